using BelsaBex.Antlr;

namespace BelsaBex.Ots.Parameters
{
    /// <summary>
    /// Evaluates a legacy monitor expression (CURRENT, MAX, MIN, BOUNDARY, SYMBOL, DRIVE_CODE) on
    /// the values of a drive parameter.
    /// </summary>
    public class MonitorExpressionProcessor : AntlrMonitorProcessor
    {
        /// <summary>
        /// The number or text the expression gives for the parameter's present values.
        /// </summary>
        public object Process(IParameter parameter, string text)
        {
            InternalValue = parameter.ValueRaw.AsInt;
            InternalMax = parameter.MaxRaw.AsInt;
            InternalMin = parameter.MinRaw.AsInt;
            if (parameter is Parameter p)
            {
                BoundaryAndDecimal = p.Boundary;
                Symbol = p.Symbol;
                DriveCode = p.DriveCode;
            }
            return ProcessMonitorAntlr(text);
        }
    }
}
