/*
 * Names the four implants whose effects ImplantRuntime applies.
 */
namespace ImplantsMod
{
    public enum ImplantType
    {
        Impulse,
        Spatial,
        Medical,
        Quantum
    }
}
