/// <summary>
/// Pairs a trigger with the genre it is measured under, held by value.
/// </summary>
public struct MeasureTriggerData {
  public dmTrigger trigger;
  public dmTriggerData.Genre genre;

  public MeasureTriggerData( dmTrigger trigger, dmTriggerData.Genre genre )
  {
    this.trigger = trigger;
    this.genre = genre;
  }
}
