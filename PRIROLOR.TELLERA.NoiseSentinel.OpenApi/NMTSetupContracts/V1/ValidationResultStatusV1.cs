namespace PRIROLOR.TELLERA.NoiseSentinel.OpenApi.NMTSetupContracts.V1
{
    /// <summary>
    /// Status of a validation result.
    /// </summary>
    public enum ValidationResultStatusV1
    {
        /// <summary>
        /// The validation succeeded.
        /// </summary>
        Success,

        /// <summary>
        /// The validation found something to look at.
        /// </summary>
        Warning,

        /// <summary>
        /// The validation failed.
        /// </summary>
        Error
    }
}
