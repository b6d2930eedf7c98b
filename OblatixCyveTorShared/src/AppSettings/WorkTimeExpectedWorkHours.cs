namespace Oblatix.CyveTor.Shared.AppSettings
{
    /// <summary>
    /// The setting workTime.expectedWorkHours: the hours a user is expected to work a day.
    /// </summary>
    public record WorkTimeExpectedWorkHours(bool Enabled, double Hours)
    {
        public static readonly WorkTimeExpectedWorkHours Default = new WorkTimeExpectedWorkHours(false, 8);
    }
}
