using TCX.Configuration;

namespace O365Service.Services
{
    public interface IUserService
    {
        Extension GetById(string id);
    }

    /// <summary>The users of this service are the PBX's extensions, found by number.</summary>
    public class UserService : IUserService
    {
        public Extension GetById(string id) => PhoneSystem.Root.GetExtensions().FirstOrDefault(x => x.Number == id);
    }
}
