// Quitter: leaves the game.
using UnityEngine;

public static class Quitter
{
	public static void Quit() { Application.Quit(); }
}
