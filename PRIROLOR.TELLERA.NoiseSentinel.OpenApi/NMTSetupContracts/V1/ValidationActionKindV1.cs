namespace PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1
{
    /// <summary>
    /// Kind of a validation action.
    /// </summary>
    public enum ValidationActionKindV1
    {
        /// <summary>
        /// Open the target Url.
        /// </summary>
        LoadUrl,

        /// <summary>
        /// Send an SMS to the target number.
        /// </summary>
        SendSms,

        /// <summary>
        /// Send an e-mail to the target address.
        /// </summary>
        SendEmail,

        /// <summary>
        /// Call the target number.
        /// </summary>
        Call,

        /// <summary>
        /// Navigate to the target.
        /// </summary>
        Navigate,

        /// <summary>
        /// E-mail action.
        /// </summary>
        Email,

        /// <summary>
        /// Activate (ignore the validation).
        /// </summary>
        Activate,

        /// <summary>
        /// Deactivate (stop ignoring the validation).
        /// </summary>
        Deactivate,

        /// <summary>
        /// Launch an application.
        /// </summary>
        ApplicationLaunch,

        /// <summary>
        /// Execute a script.
        /// </summary>
        Execute,

        /// <summary>
        /// Download the target.
        /// </summary>
        Download
    }
}
