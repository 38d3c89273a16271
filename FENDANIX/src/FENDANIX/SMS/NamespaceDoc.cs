/*
 * Declares an empty internal class with no members or behaviour.
 */
namespace FENDANIX.SMS
{
  internal class NamespaceDoc
  {
  }
}
