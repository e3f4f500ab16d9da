// Stand-in for the game engine's Screen: a fixed landscape size set by the start (StandIn.ScreenWidth/Height).
namespace UnityEngine
{
	public static class Screen
	{
		public static int width { get { return StandIn.ScreenWidth; } }
		public static int height { get { return StandIn.ScreenHeight; } }
	}
}
