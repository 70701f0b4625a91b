using Microsoft.AspNetCore.SignalR;

namespace O365Service.Hubs
{
    /// <summary>
    /// The hub at /MessageHub. Its clients receive every call change as "ServerMessage".
    /// </summary>
    public class MessageHub : Hub
    {
    }
}
