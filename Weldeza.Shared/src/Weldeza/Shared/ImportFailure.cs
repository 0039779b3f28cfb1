namespace Weldeza.Shared
{
    /// <summary>
    /// Why an import was rejected; nothing is written in any of these cases.
    /// </summary>
    public enum ImportFailure
    {
        CorruptedData,
        IncompatibleFileFormat,
        ZeroRecordsFound,
        FreePlanTasksNotSupported
    }
}
