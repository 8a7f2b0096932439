/*
 * A Rewired controller template that exposes left pedal, right pedal and slide as template axes.
 */
namespace Rewired
{
    public interface IFlightPedalsTemplate : IControllerTemplate
    {
        IControllerTemplateAxis leftPedal { get; }

        IControllerTemplateAxis rightPedal { get; }

        IControllerTemplateAxis slide { get; }
    }
}
