/*
 * Declares the four message kinds: command, response, unsolicited and multipacket response.
 */
namespace melnolia.common.router.miura
{
  public enum MiuraMessageType
  { Command, Response, Unsolicited, MultipacketResponse }
}
