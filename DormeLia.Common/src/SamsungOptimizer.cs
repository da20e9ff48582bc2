/*
 * Optimizer variants numbered 0 to 4; no, sm and lool carry longer alias names, while pie and
 * OptimizerApp have none.
 */
namespace DormeLia.Common
{
    public enum SamsungOptimizer
    {
        no = 0,
        sm = 1,
        lool = 2,
        pie = 3,
        SamsungNormal = sm,
        DeviceCare = sm,
        SamsungMayIgnore = lool,
        LoolCare = lool,
        Undefined = no,
        OptimizerApp = 4
    }
}
