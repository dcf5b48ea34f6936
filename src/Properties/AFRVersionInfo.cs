internal class AFRVersionInfo
{
    public const string CompanyName = "Contoso Ltd.";
    public const string LegalTrademark = "Contoso is a registered trademark of Contoso Ltd.";
    public const string LegalCopyright = "Copyright © Contoso Ltd. 2008-2016";
    public const string ProductName = "Fidelis Reliability";
    public const string VisibleVersionName = "V10";
    /// <summary>
    /// Must agree with the year range in LegalCopyright.
    /// </summary>
    public const short CopyrightFrom = 2008;
    public const short CopyrightTo = 2016;
    public const string FileVersion = "36.0.0.1019";
    public const string InternalMajorVersion = "36";
    public const string InternalMinorVersion = "0";
    /// <summary>
    /// Evaluates to "AFRInstance36"; changing InternalMajorVersion renames the LocalDB instance.
    /// </summary>
    public const string LocalDBInstanceName = "AFRInstance" + InternalMajorVersion;
}
