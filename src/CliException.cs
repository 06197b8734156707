/*
 * Exception type whose constructors pass an optional message and inner exception straight to
 * Exception.
 */
using System;

internal class CliException : Exception
{
    public CliException()
    {
    }

    public CliException(string message) : base(message)
    {
    }

    public CliException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
