/*
 * Proxy protocol choice, plus a callback that receives the handshake's error.
 */
using System;

namespace Org.Mentalis.Network.ProxySocket
{
  enum ProxyTypes
  {
    None = 0,
    Socks4,
    Socks5
  }

  internal delegate void HandShakeComplete(Exception error);
}
