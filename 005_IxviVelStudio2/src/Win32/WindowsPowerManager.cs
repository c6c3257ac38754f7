using System.Diagnostics;
using System.Runtime.InteropServices;
using IxviVelStudio2.Services;

namespace IxviVelStudio2.Win32;

/// <summary>
/// Lists and switches the Windows power plans through powrprof.dll, and keeps the machine awake.
/// </summary>
public class WindowsPowerManager : IWindowsPowerManager
{
    private const uint AccessScheme = 16;
    private const uint EsContinuous = 0x80000000;
    private const uint EsSystemRequired = 0x00000001;

    [DllImport("powrprof.dll")]
    private static extern uint PowerEnumerate(IntPtr rootPowerKey, IntPtr schemeGuid, IntPtr subGroupGuid,
        uint accessFlags, uint index, ref Guid buffer, ref uint bufferSize);

    [DllImport("powrprof.dll")]
    private static extern uint PowerReadFriendlyName(IntPtr rootPowerKey, ref Guid schemeGuid, IntPtr subGroupGuid,
        IntPtr settingGuid, IntPtr buffer, ref uint bufferSize);

    [DllImport("powrprof.dll")]
    private static extern uint PowerGetActiveScheme(IntPtr userRootPowerKey, out IntPtr activePolicyGuid);

    [DllImport("powrprof.dll")]
    private static extern uint PowerSetActiveScheme(IntPtr userRootPowerKey, ref Guid schemeGuid);

    [DllImport("kernel32.dll")]
    private static extern IntPtr LocalFree(IntPtr mem);

    [DllImport("kernel32.dll")]
    private static extern uint SetThreadExecutionState(uint flags);

    public List<PowerPlan> GetPlans()
    {
        var plans = new List<PowerPlan>();
        var guid = Guid.Empty;
        uint size = (uint)Marshal.SizeOf<Guid>();
        for (uint i = 0; PowerEnumerate(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, AccessScheme, i, ref guid, ref size) == 0; i++)
        {
            plans.Add(new PowerPlan(ReadName(guid), guid));
        }
        return plans;
    }

    public PowerPlan GetCurrentPlan()
    {
        PowerGetActiveScheme(IntPtr.Zero, out var ptr);
        var guid = Marshal.PtrToStructure<Guid>(ptr);
        LocalFree(ptr);
        return new PowerPlan(ReadName(guid), guid);
    }

    public void SetActive(PowerPlan plan)
    {
        PowerSetActiveScheme(IntPtr.Zero, ref plan.Guid);
    }

    public void OpenControlPanel()
    {
        Process.Start(new ProcessStartInfo("control.exe", "/name Microsoft.PowerOptions") { UseShellExecute = true });
    }

    public void PreventPowerSave()
    {
        SetThreadExecutionState(EsContinuous | EsSystemRequired);
    }

    private static string ReadName(Guid guid)
    {
        uint size = 0;
        PowerReadFriendlyName(IntPtr.Zero, ref guid, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref size);
        var buffer = Marshal.AllocHGlobal((int)size);
        try
        {
            PowerReadFriendlyName(IntPtr.Zero, ref guid, IntPtr.Zero, IntPtr.Zero, buffer, ref size);
            return Marshal.PtrToStringUni(buffer) ?? guid.ToString();
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }
}
