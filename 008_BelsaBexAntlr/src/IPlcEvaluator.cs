/*
 * Declares parameter get and set, named properties and lookups, indexed boolean, integer and
 * global integer variables, random and square-root helpers, and pin input and output by label.
 */
namespace BelsaBex.Antlr
{
    public interface IPlcEvaluator
    {
        int ParamValue(int group, int param, string modifier);
        int GetProperty(string name);
        void SetParamValue(int group, int param, string modifier, int value);
        void SetParamValue(int group, int param, string modifier, string value);
        void SetBoolVar(int varIndex, bool value);
        void SetIntVar(int varIndex, int value);
        void SetGlobalIntVar(int varIndex, int value);
        bool GetBoolVar(int varIndex);
        int GetIntVar(int varIndex);
        int GetGlobalIntVar(int varIndex);
        int GetRandom(int min, int max);
        int GetLookup(string name, int index);
        int GetSqrtVal(int val);
        bool IsEnabled();
        bool IsSigned();
        /// <summary>
        /// Pins are addressed by label, and PinExists answers whether a label is known.
        /// </summary>
        bool PinExists(string pinLabel);
        int GetInputPinValue(string pinLabel);
        /// <summary>
        /// Output writes take an integer value together with a separate decimal value.
        /// </summary>
        void SetOutputPinValue(string pinLabel, int value, int decimalvalue);
    }
}
