/*
 * Three productivity classes; DayWorkplaceSummaryReader sums only Productive and Unproductive
 * time.
 */
namespace Oblatix.CyveTor.Shared.ProductivityAndCategories
{
    public enum ProductivityType
    {
        Productive,
        Unproductive,
        Ignore
    }
}
