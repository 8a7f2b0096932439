/*
 * Enumerates environments from development through beta and QA to production.
 */
namespace GameLogic
{
    public enum Env
    {
        Dev,
        Beta,
        QALotcheck1,
        QALotcheck2,
        Prod
    }
}
