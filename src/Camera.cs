namespace Calneria.Local
{
    /// <summary>
    /// Plain mutable record; lowercase property names are kept as they stand.
    /// </summary>
    public class Camera
    {
        public string name { get; set; }
        public bool isActive { get; set;}
    }
}
