/*
 * Probes local port 443 by opening a TCP connection; success means open, and any exception means
 * closed.
 */
using System;
using System.Net.Sockets;

namespace O365SyncService.Tools
{
    public class PortHealthyChecker
    {
        public static bool IsPortOpen()
        {
            bool isOpen = false;

            try
            {
                // Only the successful connect matters; the client is disposed straight away.
                using (TcpClient tcpClient = new TcpClient("localhost", 443))
                {
                    isOpen = true;
                }
            }
            catch (Exception)
            {

                return false;
            }

            return isOpen;
        }

    }
}
