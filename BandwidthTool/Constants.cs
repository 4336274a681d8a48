/// <summary>
/// Holds fixed tuning values: transmit-rate bounds of 20 to 100, three drop identifiers, a
/// running-state code, a drop limit and a completion time.
/// </summary>
public class Constants
{
    public const int MaxTransmitRate = 100;
    public const int MinTransmitRate = 20;
    public const int ProcessingDropID = 21000;
    public const int EtherntDropID = 21005;
    public const int TriggerDropID = 21010;
    public const int State_Running = 11;
    public const int Drop_Limit = 5;
    public const double CompletionTime = 1800;

}
