// Stand-in for the third-party PasswordManagerAccess library: the Duo two-factor contract that a
// client's UI answers (choose a device and factor, give a passcode, follow the status).

namespace PasswordManagerAccess.Duo
{
    public enum DuoFactor
    {
        Push,
        Call,
        Passcode,
    }

    public enum DuoStatus
    {
        Success,
        Error,
        Info,
    }

    public class DuoDevice
    {
        public DuoDevice(string id, string name, DuoFactor[] factors)
        {
            Id = id;
            Name = name;
            Factors = factors;
        }

        public string Id { get; }
        public string Name { get; }
        public DuoFactor[] Factors { get; }
    }

    public readonly struct DuoChoice
    {
        public DuoChoice(DuoDevice device, DuoFactor factor, bool rememberMe)
        {
            Device = device;
            Factor = factor;
            RememberMe = rememberMe;
        }

        public DuoDevice Device { get; }
        public DuoFactor Factor { get; }
        public bool RememberMe { get; }
    }

    public interface IDuoUi
    {
        /// <summary>
        /// Null cancels the sign-in.
        /// </summary>
        DuoChoice? ChooseDuoFactor(DuoDevice[] devices);
        string ProvideDuoPasscode(DuoDevice device);
        void UpdateDuoStatus(DuoStatus status, string text);
    }
}
