// Stand-in for MelonLoader.Utils: MelonEnvironment (UserData folder under the working folder).
using System.IO;

namespace MelonLoader.Utils
{
    public partial class MelonEnvironment
    {
        private static string _userData;
        public static string UserDataDirectory
        {
            get => _userData ?? Path.Combine(Directory.GetCurrentDirectory(), "UserData");
            set => _userData = value;
        }
    }
}
