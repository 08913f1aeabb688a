using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The game played on the scenes that example/Program.cs builds.
/// The engine stand-in is static, so all tests stay in this one class and run one at a time.</summary>
public class GameTests : IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so each test gets its own folder and no saved best
	/// carries over to another test.
	/// </summary>
	private readonly string m_dir = Directory.CreateTempSubdirectory().FullName;

	public GameTests()
	{
		// Set before the scene is built, so the files the tests write and read are all under
		// m_dir.
		Application.persistentDataPath = m_dir;
		// Engine.quit is static, and the escape test leaves it true.
		Engine.quit = false;
		Program.register();
		Engine.load("test");
		// Cleared after loading, so the "scene test" line printed by load is not counted; the
		// splash test expects 0 and then 1.
		Engine.lines.Clear();
	}

	public void Dispose()
	{
		Directory.Delete(m_dir, true);
	}

	/// <summary>
	/// The keys are pressed in every frame of the batch, so frames(60, KeyCode.Space) is 60 taps.
	/// </summary>
	private static void frames(int count, params KeyCode[] keys)
	{
		for (int i = 0; i < count; i++)
			Engine.frame(1 / 60f, keys);
	}

	private static GameObject find(string name)
	{
		// Only roots are searched, so children of gameOverWindow such as medalSlot are checked
		// through the printed lines instead; First throws if no root has the name.
		return Engine.roots.First(o => o.name == name);
	}

	private static GameObject[] tubes()
	{
		// Clones are roots named after their prefab plus "(Clone)", while the prefabs themselves
		// were taken out of the roots, so only live tubes match.
		return Engine.roots.Where(o => o.name.EndsWith("Tube(Clone)")).ToArray();
	}

	private static int count(string line)
	{
		// Counts whole lines that match exactly.
		return Engine.lines.Count(l => l == line);
	}

	/// <summary>Waits out get-ready, then taps once to start the game.</summary>
	private static void startGame()
	{
		// A tap after only 10 frames is ignored (see aTapStartsTheGameOnlyAfterAPause), so 20
		// frames pass first.
		frames(20);
		frames(1, KeyCode.Space);
	}

	/// <summary>Taps to hold the bird at the gap of the next tube, which is centred 3.6 above the
	/// tube, until the score is reached.</summary>
	private static void fly(int points)
	{
		var bird = find("bird").transform;
		// The 3000-frame cap ends a run that never scores, so the assert below fails instead of
		// the loop running forever.
		for (int i = 0; i < 3000 && cGlobal.score < points; i++)
		{
			var next = tubes().Where(t => t.transform.position.x > 2.5f).OrderBy(t => t.transform.position.x).First();
			// Tapping below 3.4 above the tube, 0.2 under the gap's centre, keeps the bird near
			// the middle of the gap.
			bool tap = bird.position.y < next.transform.position.y + 3.4f;
			frames(1, tap ? new[] { KeyCode.Space } : new KeyCode[0]);
		}
		Assert.Equal(points, cGlobal.score);
	}

	private void writeBest(string text)
	{
		File.WriteAllText(Path.Combine(m_dir, "bestScore.xml"), text);
	}

	[Fact]
	public void splashLoadsTheGameAfterThreeSeconds()
	{
		Engine.load("splash");
		frames(178);
		Assert.Equal(0, count("scene test"));
		frames(4);
		Assert.Equal(1, count("scene test"));
		Assert.NotNull(find("main").GetComponent<cMain>());
	}

	[Fact]
	public void startBuildsTheWorldInGetReady()
	{
		frames(1);
		bool night = find("nightSky").activeSelf;
		Assert.NotEqual(night, find("daySky").activeSelf);
		var all = tubes();
		Assert.Equal(10, all.Length);
		Assert.All(all, t => Assert.Equal(night ? "nightTube(Clone)" : "dayTube(Clone)", t.name));
		for (int i = 0; i < 10; i++)
		{
			// Tube i sits at x = 8 + 3i, giving 8, 11, up to 35 for i = 9, checked to 3 decimal
			// places.
			Assert.Equal(8 + i * 3, all[i].transform.position.x, 3);
			Assert.InRange(all[i].transform.position.y, -2, 0);
		}
		Assert.Equal(2.7f, find("bird").transform.position.y, 3);
		Assert.True(find("getReady").activeSelf && find("title").activeSelf);
		Assert.False(find("gameOver").activeSelf || find("gameOverWindow").activeSelf || find("score0").activeSelf);

		var sprite = find("bird").GetComponent<SpriteRenderer>().sprite;
		float ground = find("ground1").transform.position.x;
		frames(7);
		Assert.NotSame(sprite, find("bird").GetComponent<SpriteRenderer>().sprite);
		Assert.True(find("ground1").transform.position.x < ground);
	}

	[Fact]
	public void aTapStartsTheGameOnlyAfterAPause()
	{
		frames(10);
		frames(1, KeyCode.Space);
		Assert.True(find("getReady").activeSelf);
		Assert.Equal(0, count("sound flip"));
		frames(10);
		frames(1, KeyCode.Space);
		Assert.False(find("getReady").activeSelf || find("title").activeSelf);
		Assert.Equal(1, count("sound flip"));
	}

	[Fact]
	public void theBirdFallsFlapsTiltsAndStopsAtTheTop()
	{
		startGame();
		frames(1);
		var bird = find("bird").transform;
		Assert.True(bird.position.y > 2.7f && bird.eulerAngles.z > 0);
		frames(20);
		float y = bird.position.y;
		frames(1);
		Assert.True(bird.position.y < y && bird.eulerAngles.z < 0);
		frames(60, KeyCode.Space);
		Assert.Equal(4.7f, bird.position.y, 3);
		Assert.Equal(61, count("sound flip"));
	}

	[Fact]
	public void groundAndTubesComeBackAtTheEnd()
	{
		frames(1);
		// After the first frame, ground0 is 3.33 to the right of ground2.
		Assert.Equal(find("ground2").transform.position.x + 3.33f, find("ground0").transform.position.x, 4);
		startGame();
		var all = tubes();
		float y = all[0].transform.position.y;
		fly(4);
		// Once 4 points are scored, tube 0 has moved to 3 past tube 9, and its height has changed.
		Assert.Equal(all[9].transform.position.x + 3, all[0].transform.position.x, 4);
		Assert.NotEqual(y, all[0].transform.position.y);
	}

	[Fact]
	public void aGapScoresOnePoint()
	{
		startGame();
		fly(1);
		frames(5);
		Assert.Equal("digit1", find("score0").GetComponent<UnityEngine.UI.Image>().sprite.name);
		Assert.Equal(1, count("sound score"));
	}

	[Fact]
	public void reachingTheGroundEndsTheGame()
	{
		startGame();
		frames(60);
		// IndexOf gives -1 when the hit sound never played, so the check needs hit > 0.
		int hit = Engine.lines.IndexOf("sound hit");
		Assert.True(hit > 0 && find("gameOverWindow").activeSelf && find("gameOver").activeSelf);
		Assert.Equal(0.6f, find("bird").transform.position.y, 3);
		Assert.Contains("image windowScore0: smallDigit0", Engine.lines);
		Assert.Contains("hidden medalSlot", Engine.lines);
		Assert.Equal(1, count("sound die"));
	}

	[Fact]
	public void touchingATubeEndsTheGameAndTheDieSoundFollows()
	{
		startGame();
		var bird = find("bird").transform;
		for (int i = 0; i < 600 && count("sound hit") == 0; i++)
			frames(1, KeyCode.Space);
		Assert.Equal(4.7f, bird.position.y, 3);
		Assert.True(find("gameOverWindow").activeSelf);
		frames(6);
		Assert.Equal(0, count("sound die"));
		frames(1);
		Assert.Equal(1, count("sound die"));
	}

	[Fact]
	public void aNewBestIsSavedAndReadBackAfterARestart()
	{
		// An unreadable file: a score of 1 is still expected to become the best and be written
		// back.
		writeBest("<scores><best>");
		startGame();
		fly(1);
		frames(200);
		Assert.Contains("image windowBest0: smallDigit1", Engine.lines);
		Assert.Contains("image medalSlot: medal0", Engine.lines);
		Assert.Contains("<best>1</best>", File.ReadAllText(Path.Combine(m_dir, "bestScore.xml")));

		Engine.load("test");
		Engine.lines.Clear();
		startGame();
		frames(60);
		Assert.Contains("image windowBest0: smallDigit1", Engine.lines);
	}

	[Fact]
	public void medalsGoToOneOrTwoShortOfTheBestAndTheBestShowsThreeDigits()
	{
		// Each run scores 1 point: a best of 2 gives medal1, 3 gives medal2, and 1234 gives no
		// medal, so the slot is hidden.
		foreach (var (best, medal) in new[] { (2, "medal1"), (3, "medal2"), (1234, null) })
		{
			writeBest("<scores><best>" + best + "</best></scores>");
			Engine.load("test");
			Engine.lines.Clear();
			startGame();
			fly(1);
			frames(200);
			Assert.Equal(medal == null, Engine.lines.Contains("hidden medalSlot"));
			// Split(' ')[2] takes the sprite name from a line such as "image medalSlot: medal1".
			Assert.Equal(medal, Engine.lines.FirstOrDefault(l => l.StartsWith("image medalSlot"))?.Split(' ')[2]);
		}
		// The window's best shows the first three digits, the last of them in the first slot.
		Assert.Equal(new[] { "smallDigit3", "smallDigit2", "smallDigit1" }, Engine.lines.Where(l => l.StartsWith("image windowBest")).Select(l => l.Split(' ')[2]));
	}

	[Fact]
	public void aLateTapRestartsInGetReady()
	{
		startGame();
		frames(60);
		// 60 frames after the start, the game is over, but this early tap does not reload the
		// scene; the tap after 30 more frames does.
		frames(1, KeyCode.Space);
		Assert.Equal(0, count("scene test"));
		frames(30);
		frames(1, KeyCode.Space);
		Assert.Equal(1, count("scene test"));
		frames(1);
		Assert.Equal(0, cGlobal.score);
		Assert.True(find("getReady").activeSelf);
		Assert.False(find("gameOverWindow").activeSelf);
	}

	[Fact]
	public void escapeOpensTheStatsAndQuits()
	{
		frames(1, KeyCode.Escape);
		// The URL line comes just before "quit", which is the last line printed.
		Assert.StartsWith("open http", Engine.lines[^2]);
		Assert.Equal("quit", Engine.lines[^1]);
		Assert.True(Engine.quit);
	}
}
