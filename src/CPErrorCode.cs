namespace Pritatro.CommonTool.CPService
{
    /// <summary>
    /// This enum type should be added in the enum file.
    /// </summary>
    public enum CPErrorCode
    {
        /// <summary>
        /// Each name ends in its numeric value. The name text from ToString() is what is passed on
        /// as the error code.
        /// </summary>
        ErrorCPUnpack18001 = 18001,
        ErrorCPPack18002 = 18002,
        ErrorCPCreateDef18003 = 18003,
        ErrorCPModelVerInfor18004 = 18004,
        ErrorCPCPVerInfor18005 = 18005,
    }
}
