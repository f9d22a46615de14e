/*
 * Plain data holder pairing a name with an active flag, both freely settable.
 */
namespace Calneria.Local
{
    public class Camera
    {
        public string name { get; set; }
        public bool isActive { get; set;}
    }
}
