// Stand-in for what Godot's C# source generator writes for CardGenerator's [Signal]
// GeneratedEventHandler: the nested SignalName class that names the signal for EmitSignal.
public partial class CardGenerator
{
	public class SignalName
	{
		public static readonly string Generated = "Generated";
	}
}
