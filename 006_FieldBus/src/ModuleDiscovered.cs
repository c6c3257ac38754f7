/*
 * Callback type that receives a found Module and returns nothing.
 */
using FieldBus.Modules;

namespace FieldBus
{
    public delegate void ModuleDiscovered(Module module);
}
