namespace FT8XXXOnOffTester
{
    /// <summary>
    /// Chip family, numbered as MainWindow's chipID: 0 for 8213, 1 for 8215/8132.
    /// </summary>
    public enum ChipID
    {
        CHIPID_HUAXIAN = 0,
        CHIPID_TAIDI = 1,
    }
}
