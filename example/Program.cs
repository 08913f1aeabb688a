// Does the host's part: builds the objects of the scenes "splash" and "test" (there are no scene
// files; art and sounds are named placeholders), then runs 60 frames a second with the console's keys.
using System;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
	public static void Main()
	{
		register();
		Engine.load("splash");
		while (!Engine.quit)
		{
			var keys = new System.Collections.Generic.List<KeyCode>();
			while (Console.KeyAvailable)
			{
				var key = Console.ReadKey(true).Key;
				if (key == ConsoleKey.Spacebar)
					keys.Add(KeyCode.Space);
				else if (key == ConsoleKey.Escape)
					keys.Add(KeyCode.Escape);
			}
			Engine.frame(1 / 60f, keys.ToArray());
			Thread.Sleep(1000 / 60);
		}
	}

	public static void register()
	{
		Engine.scenes["splash"] = () => new GameObject("splash").AddComponent<cSplash>();
		Engine.scenes["test"] = buildGame;
	}

	private static void buildGame()
	{
		var main = new GameObject("main");
		main.AddComponent<AudioSource>();
		var game = main.AddComponent<cMain>();
		game.m_sndFlip = new AudioClip { name = "flip" };
		game.m_sndHit = new AudioClip { name = "hit" };
		game.m_sndDie = new AudioClip { name = "die" };
		game.m_sndScore = new AudioClip { name = "score" };
		game.m_numbers = sprites("digit", 10);
		game.m_numbersSmall = sprites("smallDigit", 10);
		game.m_medals = sprites("medal", 3);
		game.m_birdSprites = sprites("bird", 3);
		game.m_scoresImgs = images("score", 3, null);
		game.m_winGameOver = new GameObject("gameOverWindow");
		game.m_scoresImgsWinDead = images("windowScore", 3, game.m_winGameOver);
		game.m_bscoresImgsWinDead = images("windowBest", 3, game.m_winGameOver);
		game.m_medalSlot = image("medalSlot", game.m_winGameOver);
		game.m_uiGetReady = new GameObject("getReady");
		game.m_uiGameOver = new GameObject("gameOver");
		game.m_uiTitle = new GameObject("title");
		game.m_bird = new GameObject("bird");
		game.m_bird.AddComponent<SpriteRenderer>();
		box(game.m_bird, 0.4f, 0.3f);
		game.m_grounds = new[] { new GameObject("ground0"), new GameObject("ground1"), new GameObject("ground2") };
		game.m_skies = new[] { new GameObject("daySky"), new GameObject("nightSky") };
		game.m_tubePrefab = new[] { tubePrefab("dayTube"), tubePrefab("nightTube") };
	}

	/// <summary>A root out of the scene holding a top and a bottom tube and, between them, a gap
	/// 1.6 high centred 3.6 above the root: with the root 2 to 0 below the ground line, the gap's
	/// centre is 1.6 to 3.6, which the bird, a 0.3 high box moving between 0.6 and 4.7, reaches.</summary>
	private static GameObject tubePrefab(string name)
	{
		var root = new GameObject(name);
		Engine.roots.Remove(root);
		part(root, "top", 7.4f, 0.5f, 6).AddComponent<cCollideTube>();
		part(root, "bottom", -0.2f, 0.5f, 6).AddComponent<cCollideTube>();
		part(root, "gap", 3.6f, 0.1f, 1.6f).AddComponent<cCollidePath>();
		return root;
	}

	private static GameObject part(GameObject parent, string name, float y, float width, float height)
	{
		var o = new GameObject(name);
		o.transform.parent = parent.transform;
		o.transform.localPosition = new Vector3(0, y, 0);
		box(o, width, height);
		return o;
	}

	private static void box(GameObject o, float width, float height)
	{
		var box = o.AddComponent<Collider2D>();
		box.width = width;
		box.height = height;
	}

	private static Sprite[] sprites(string name, int count)
	{
		return Enumerable.Range(0, count).Select(i => new Sprite { name = name + i }).ToArray();
	}

	private static Image[] images(string name, int count, GameObject parent)
	{
		return Enumerable.Range(0, count).Select(i => image(name + i, parent)).ToArray();
	}

	private static Image image(string name, GameObject parent)
	{
		var o = new GameObject(name);
		if (parent != null)
			o.transform.parent = parent.transform;
		return o.AddComponent<Image>();
	}
}
