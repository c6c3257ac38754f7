/*
 * Turns stored layout items into live layout controls. GetControl picks a builder by the item's
 * runtime type, and each builder passes the shared Lua service; image and grid builders also pass
 * the ImagePath current at that moment, and grids receive the factory itself. Parameter items are
 * first looked up in the parameter manager and yield a list or range control, or null when the
 * parameter is missing or of another kind. Every control returned starts with CanBeMoved set to
 * false.
 */
using System.Linq;
using BelsaBex.Logging;
using BelsaBex.Ots.CustomLayout;
using BelsaBex.Ots.Devices.Services;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles.OTP;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.CustomLayout.Controls;

namespace IxviVelStudio2.CustomLayout;

public class ControlFactory : IControlFactory
{
    private static readonly ILogger Log = LogFactoryManager.CreateLogger<ControlFactory>();
    private readonly ILuaService _runner;
    private readonly IParameterManager _parameterManager;

    public ControlFactory(ILuaService runner, IParameterManager parameterManager)
    {
        _runner = runner;
        _parameterManager = parameterManager;
    }

    /// <summary>
    /// This is read on each GetControl call and passed to image and grid controls as their working
    /// directory, so it must be set before those items are built.
    /// </summary>
    public string ImagePath { get; set; }

    public ILayoutViewControl? GetControl(BaseItem item)
    {
        // Unknown item types yield null rather than throwing, so callers must handle a missing
        // control.
        ILayoutViewControl? result = item switch
        {
            LedItem ledItem => GetLed(ledItem),
            TextItem textItem => GetTextBlock(textItem),
            ImageItem imageItem => GetImage(imageItem, ImagePath),
            LineItem lineItem => GetLine(lineItem),
            ParameterItem parameterItem => GetParameter(parameterItem),
            GridItem gridItem => GetGrid(gridItem, ImagePath),
            _ => null,
        };

        // By default, items cant be moved
        if (result != null)
        {
            result.CanBeMoved = false;
        }

        return result;
    }

    private ILayoutViewControl? GetParameter(ParameterItem item)
    {
        // Prefers the variable named value and otherwise falls back to the first one; Vars[0] is
        // evaluated before the search, so an item with no variables fails here.
        var parameterVar = item.Vars.FirstOrDefault(v => v.Name == "value", item.Vars[0]);
        Log.LogDebug("Trying to get Parameter {param}", parameterVar.Parameter);
        // When an object id can be extracted from the reference, the lookup is by id; otherwise
        // the raw reference string is used as the key.
        var id = Parameter.GetObjectIdFrom(parameterVar.Parameter);
        BelsaBex.Ots.Parameters.IParameter? parameter;
        if (id != null)
        {
            parameter = _parameterManager.GetParameter(id);
        }
        else
        {
            parameter = _parameterManager.GetParameter(parameterVar.Parameter);
        }

        // A missing parameter is logged and skipped, which leaves the item out of the layout
        // instead of failing the whole build.
        if (parameter == null)
        {
            Log.LogError("Could not find parameter in current drives parameter set, This parameter will not be shown");
            return null;
        }

        ILayoutViewControl? result = null;

        // Only list and range parameters have controls; any other parameter type falls through
        // with result still null.
        switch (parameter)
        {
            case ListParameter listParameter:
                Log.LogDebug("List type parameter found");
                result = new ListParameterLayout(_runner, item, listParameter);
                break;

            case RangeParameter rangeParameter:
                Log.LogDebug("Range type parameter found");
                result = new RangeParameterLayout(_runner, item, rangeParameter);
                break;

            default:
                Log.LogDebug("This type of parameter is not yet supported");
                break;
        }

        return result;
    }

    private DecorativeLine GetLine(LineItem item)
    {
        Log.LogDebug("Line control found");
        return new DecorativeLine(_runner, item);
    }

    private LedLayout GetLed(LedItem item)
    {
        return new LedLayout(_runner, item);
    }

    private DecorativeTextLayout GetTextBlock(TextItem item)
    {
        Log.LogDebug("TextBlock control found");
        return new DecorativeTextLayout(_runner, item);
    }

    private DecorativeImage GetImage(ImageItem item, string workingDir)
    {
        Log.LogDebug("Image control found");
        return new DecorativeImage(_runner, item, workingDir);
    }

    private DecorativeGrid GetGrid(GridItem item, string workingDir)
    {
        Log.LogDebug("Grid control init finished");
        // The grid gets this factory along with the same runner and working directory.
        return new DecorativeGrid(_runner, item, workingDir, this);
    }
}
