/*
 * Lists power plans, reads and sets the active one, opens Control Panel, and prevents power
 * saving.
 */
using System.Collections.Generic;

namespace IxviVelStudio2.Services
{
    public interface IWindowsPowerManager
    {
        List<PowerPlan> GetPlans();

        PowerPlan GetCurrentPlan();

        void SetActive(PowerPlan plan);

        void OpenControlPanel();

        void PreventPowerSave();
    }
}
