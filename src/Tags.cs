/// <summary>
/// Shared tag strings for CompareTag checks; Tank uses Decor and Collectable to ignore scenery and
/// pickups in shots and collisions.
/// </summary>
public class Tags
{
	public static readonly string Dynamite = "Dynamite";

	public static readonly string Coins = "Coins";

	public static readonly string Car = "Car";

	public static readonly string Player = "Player";

	public static readonly string Decor = "Decor";

	public static readonly string Collectable = "Collectable";

	public static readonly string TreeGroup = "TreeGroup";

	public static readonly string Sensor = "Sensor";
}
