// The start: builds the scene and runs it in the console player.
public static class Program {
	public static void Main() {
		Scene.load().consolePlayer.run();
	}
}
