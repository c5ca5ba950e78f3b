namespace CommonRegister.Helpers
{
    /// <summary>
    /// Created once when the module starts (NewRegisterBuyHelper's static constructor).
    /// </summary>
    public class RegisterInteractivHelper
    {
        public static RegisterInteractivHelper Instance { get; } = new RegisterInteractivHelper();

        private RegisterInteractivHelper()
        {
        }
    }
}
