/*
 * Carries an ErrorKind, read through Kind, alongside the message and an optional inner exception.
 */
using System;

public sealed class ProcessingException : Exception
{
    public readonly ErrorKind Kind;

    public ProcessingException(ErrorKind kind, string message, Exception innerException = null)
        : base(message, innerException)
    {
        Kind = kind;
    }
}
