namespace AsLib
{
    /// <summary>
    /// Point light shader holder of the map.
    /// </summary>
    public class AsPointLight
    {
    }
}
