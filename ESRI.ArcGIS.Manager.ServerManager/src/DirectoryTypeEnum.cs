namespace ESRI.ArcGIS.Manager.ServerManager
{
    /// <summary>
    /// Kinds of directories: the server's own (output, cache, jobs, index) and the Manager's input
    /// (catalog) and user directories. The pages name some kinds in other spellings, kept as
    /// aliases of the same values.
    /// </summary>
    public enum DirectoryTypeEnum
    {
        OutputDirectory = 0,
        CacheDirectory = 1,
        JobsDirectory = 2,
        IndexDirectory = 3,
        CatalogDirectory = 4,
        UserDirectory = 5,
        Output = OutputDirectory,
        OUTPUT = OutputDirectory,
        JOB = JobsDirectory,
        Input = CatalogDirectory
    }
}
