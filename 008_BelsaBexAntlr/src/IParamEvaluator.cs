/*
 * Declares reads and writes of values addressed by group, parameter and modifier, with integer or
 * string writes, plus drive code and subcode.
 */
namespace BelsaBex.Antlr
{
    public interface IParamEvaluator
    {
        int ParamValue(int group, int param, string modifier);
        void SetParamValue(int group, int param, string modifier, int value);
        void SetParamValue(int group, int param, string modifier, string value);
        bool IsKw();
        int DriveCode { get; }
        int DriveSubCode { get; }
    }
}
