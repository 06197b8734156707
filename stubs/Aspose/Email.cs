/*
 * Stand-in for the paid Aspose.Email library, which is not part of this build. The program only
 * names this type (as a parameter of a hidden method), so it has no members.
 */
namespace Aspose.Email
{
    public class MailMessage
    {
    }
}
