/*
 * Runs a round as a three-state machine (preGame, game, gameOver) driven from Update. Start lays
 * out the sky, the ground pieces and ten tube copies, then enters preGame. changeMode is the only
 * place the mode changes and the UI panels switch. In game mode, each frame applies gravity to the
 * bird, scrolls the ground and tubes as recycled rows, and polls the static flags in cGlobal that
 * the trigger scripts set. On game over the best score is read from and written to an XML file,
 * the score panel and a medal are shown, and a later press reloads the scene.
 */
using UnityEngine;
using System.IO;
using System.Xml;

public class cMain : MonoBehaviour 
{
	public AudioClip m_sndFlip;
	public AudioClip m_sndHit;
	public AudioClip m_sndDie;
	public AudioClip m_sndScore;
	public Sprite[] m_numbers;
	public Sprite[] m_numbersSmall;
	public UnityEngine.UI.Image[] m_scoresImgsWinDead;
	public UnityEngine.UI.Image[] m_bscoresImgsWinDead;
	public UnityEngine.UI.Image[] m_scoresImgs;
	public Sprite[] m_medals;
	public UnityEngine.UI.Image m_medalSlot;
	public  GameObject m_winGameOver;
	public  GameObject m_uiGetReady;
	public  GameObject m_uiGameOver;
	public  GameObject m_uiTitle;
	public  Sprite[] m_birdSprites;
	public  GameObject m_bird;
	public  GameObject[] m_grounds;
	public  GameObject[] m_tubePrefab;
	public  GameObject[] m_skies;
	
	/// <summary>
	/// Ground and tube pieces that scroll to this x are moved to the back of their row.
	/// </summary>
	private float m_groundLeft = -4;
	private float m_groundSize = 3.33f;
	private float m_scrollSpeed = 1;
	private int m_lastGroundIndex = 0;
		
	private GameObject[] m_tubes;
	private int m_lastTubeIndex = 0;
	private enum eModes { preGame, game, gameOver };
	/// <summary>
	/// Starts as game rather than preGame, so the changeMode(preGame) call in Start is not dropped
	/// by its same-mode early return.
	/// </summary>
	private eModes m_gameMode = eModes.game;
	private SpriteRenderer m_birdSpRen;
	private int m_curBirdFrame = 0;
	private float m_birdAnimTime = 0;
	private float m_modeTime = 0;
	/// <summary>
	/// birdFly subtracts deltaTime*0.2 from a speed that is added to y once per frame, so speed is
	/// in units per frame.
	/// </summary>
	private float m_grav = 0.2f;
	private float m_birdSpeedVer = 0;
	/// <summary>
	/// Vertical limits: the bird stops at the top, but reaching m_birdBottom counts as a crash.
	/// </summary>
	private float m_birdTop = 4.7f;
	private float m_birdBottom = 0.6f;
	private float m_birdStartX = 3;
	private float m_birdStartY = 2.7f;
	private bool m_isDieSoundPlayed = false;
	private string m_bestScoreFilename;

	
	private void Start()
	{
		m_bestScoreFilename = Application.persistentDataPath + "/bestScore.xml";
		int state = 0; //0-day,1-night
		m_skies[0].SetActive(true); 
		m_skies[1].SetActive(false);
		// Range(0,100) returns 0..99, so night (state 1) is picked for 51..99, 49 chances in 100;
		// state also picks the tube prefab below.
		if (Random.Range(0, 100) > 50) 
		{
			state = 1;
			m_skies[0].SetActive(false);
			m_skies[1].SetActive(true);
		}
		m_birdSpRen = m_bird.GetComponent<SpriteRenderer>();

		m_bird.transform.position = new Vector3(m_birdStartX, m_birdStartY, 0);
		m_bird.transform.eulerAngles = new Vector3(0, 0, 0);
		m_birdSpeedVer = 0;

		for (int i = 0; i < m_grounds.Length; i++)
		{
			m_grounds[i].transform.position = new Vector3(m_groundLeft + i * m_groundSize, 0, 0);
		}

		// The rightmost piece is the last one laid out; scrollGround chains recycled pieces after
		// it.
		m_lastGroundIndex = m_grounds.Length - 1;

		m_tubes = new GameObject[10];
		for (int i = 0; i < m_tubes.Length; i++) 
		{
			m_tubes[i] = Instantiate(m_tubePrefab[state]) as GameObject;
			// Tubes start at x = 8, 11, ..., 35, each with a height offset in [-2, 0].
			m_tubes[i].transform.position = new Vector3(8 + i * 3, Random.Range(0.0f, -2), 0);
		}

		m_lastTubeIndex = m_tubes.Length - 1;
		changeMode(eModes.preGame);
	}
	
	private void Update()
	{
		//EXIT - click "esc"!
		if (Input.GetKeyDown (KeyCode.Escape)) 
		{
			Application.OpenURL("http://www.arcade-portal.example/stats/flappy-bird-new.html");
			Application.Quit ();			
			return;
		}	

		// changeMode resets this to 0, so it measures time spent in the current mode for the
		// delays below.
		m_modeTime += Time.deltaTime;
		if (m_gameMode == eModes.game) 
		{
			printScores(cGlobal.score);
			// Clearing the flag makes the sound play once per set; several points in one frame
			// still play a single sound.
			if (cGlobal.needPlayTakeScoreSound)
			{
				cGlobal.needPlayTakeScoreSound = false;
				audio.PlayOneShot(m_sndScore);
			}
			birdFly();
			if (isKeyFlyPressed())
				flipBird();
			animateBird();
			scrollGround(m_scrollSpeed);
			scrollTubes(m_scrollSpeed);
			// isStrikeTube is only reset in changeMode(preGame), so once set it holds until the
			// scene restarts.
			if (cGlobal.isStrikeTube)
				changeMode(eModes.gameOver);
		}
		else if (m_gameMode == eModes.gameOver) 
		{
			// The die sound waits 0.1 s after the hit sound played on entering gameOver.
			if (m_modeTime > 0.1f && !m_isDieSoundPlayed) 
			{
				audio.PlayOneShot(m_sndDie);
				m_isDieSoundPlayed = true;
			}

			// The bird keeps falling until it rests at m_birdBottom; the changeMode(gameOver) call
			// made there is ignored because the mode is unchanged.
			birdFly();
			// Input is ignored for the first 0.5 s of gameOver; reloading the scene reruns Start,
			// which resets the cGlobal state through changeMode(preGame).
			if (isKeyFlyPressed() && m_modeTime >= 0.5f)
				Application.LoadLevel("test");
		}
		else if (m_gameMode == eModes.preGame) 
		{
			animateBird();
			scrollGround(m_scrollSpeed);
			// The press that starts play also gives the first flap.
			if (isKeyFlyPressed() && m_modeTime > 0.3f)
			{
				changeMode(eModes.game);
				flipBird();
			}
		}
	}
	
	private bool isKeyFlyPressed()
	{
		if (Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Space))
			return true;
		return false;
	}
	
	private void flipBird()
	{
		// An upward speed of 0.05 units per frame decays to zero after 0.25 s of frames with
		// gravity 0.2.
		m_birdSpeedVer = 0.05f;
		audio.PlayOneShot(m_sndFlip);
	}
	
	private void birdFly()
	{
		m_birdSpeedVer -= Time.deltaTime * m_grav;
		Vector3 pos = m_bird.transform.position;
		pos+=new Vector3(0, m_birdSpeedVer, 0);
		if (pos.y > m_birdTop)
		{
			pos.y = m_birdTop;
			m_birdSpeedVer = 0;
		}
		else if (pos.y < m_birdBottom) 
		{
			pos.y = m_birdBottom;
			m_birdSpeedVer = 0;
			changeMode(eModes.gameOver);
		}
		m_bird.transform.position = pos;
		
		//plane's rotate
		Vector3 angles = m_bird.transform.eulerAngles;
		// Tilt follows speed: a fresh flap of 0.05 gives 12.5 degrees nose up, and falling speeds
		// tilt it down.
		angles.z = m_birdSpeedVer*250;
		m_bird.transform.eulerAngles = angles;
	}
	
	private void changeMode(eModes newMode)
	{
		// The early return lets birdFly request gameOver on every grounded frame without replaying
		// the hit sound or resaving.
		if (newMode == m_gameMode)
			return;
		
		if (newMode == eModes.preGame) 
		{
			cGlobal.score = 0;
			cGlobal.isStrikeTube = false;
			cGlobal.needPlayTakeScoreSound = false;
			
			m_uiGetReady.SetActive(true);
			m_uiTitle.SetActive(true);
			m_uiGameOver.SetActive(false);

			hideScoresPanel();
			m_winGameOver.SetActive(false);
		}
		else if (newMode == eModes.game) 
		{
			m_uiGetReady.SetActive(false);
			m_uiTitle.SetActive(false);
			m_uiGameOver.SetActive(false);
		}
		else if (newMode == eModes.gameOver) 
		{
			audio.PlayOneShot(m_sndHit);
			m_isDieSoundPlayed = false;

			// bestScore keeps the old best for the display and medal check, even after a higher
			// score is saved.
			int bestScore = loadBestScore (m_bestScoreFilename);
			if (cGlobal.score > bestScore)
				saveBestScore(cGlobal.score, m_bestScoreFilename);

			m_winGameOver.SetActive (true);
			printScoresWinDead (cGlobal.score, m_scoresImgsWinDead);
			// Shows the new best without rereading the file.
			printScoresWinDead (System.Math.Max(cGlobal.score, bestScore), m_bscoresImgsWinDead);
			showMedals (cGlobal.score, bestScore);

			m_uiGetReady.SetActive(false);
			m_uiGameOver.SetActive(true);
		}
		
		m_gameMode = newMode;
		m_modeTime = 0;
	}
	
	/// <summary>
	/// Moves each piece left by speed*deltaTime and recycles any piece that reaches m_groundLeft;
	/// m_lastGroundIndex tracks the rightmost piece.
	/// </summary>
	private void scrollGround(float scrollSpeed)
	{
		for (int i = 0; i < m_grounds.Length; i++)
		{
			Vector3 pos = m_grounds[i].transform.position;
			pos+=new Vector3(-scrollSpeed * Time.deltaTime, 0, 0);

			if (pos.x <= m_groundLeft)
			{
				// Moves the piece behind the last one moved, keeping the 3.33 spacing; a last piece
				// later in the array has not scrolled yet in this frame.
				pos.x = m_grounds[m_lastGroundIndex].transform.position.x + m_groundSize;
				if (m_lastGroundIndex > i)
					pos.x -= scrollSpeed * Time.deltaTime;
				m_lastGroundIndex = i;
			}

			m_grounds[i].transform.position = pos;
		}
	}

	private void scrollTubes(float scrollSpeed)
	{
		for (int i = 0; i < m_tubes.Length; i++)
		{
			Vector3 pos = m_tubes[i].transform.position;
			pos+=new Vector3(-scrollSpeed * Time.deltaTime, 0, 0);
			
			if (pos.x <= m_groundLeft)
			{
				// Uses the same recycling as scrollGround with 3-unit spacing. For example, a tube
				// at -4.01 with the rightmost tube at 26 goes to 29 and gets a new random height.
				pos.x = m_tubes[m_lastTubeIndex].transform.position.x + 3;
				if (m_lastTubeIndex > i)
					pos.x -= scrollSpeed * Time.deltaTime;
				pos.y = Random.Range(0.0f, -2);
				m_lastTubeIndex = i;
			}
			
			m_tubes[i].transform.position = pos;
		}
	}

	private void animateBird()
	{
		// Frames advance every 0.1 s, wrapping to frame 0 after the last sprite.
		m_birdAnimTime -= Time.deltaTime;
		if (m_birdAnimTime <= 0)
		{
			m_birdAnimTime = 0.1f;
			m_curBirdFrame++;
			if (m_curBirdFrame == m_birdSprites.Length)
				m_curBirdFrame = 0;

			m_birdSpRen.sprite = m_birdSprites[m_curBirdFrame];
		}
	}

	private void printScores(int scores) 
	{
		// Digits fill slots left to right: 42 puts 4 in slot 0 and 2 in slot 1. Unused slots are
		// hidden, and digits beyond the slot count are not shown.
		string scoresStr = "" + scores;
		for(int i = 0; i < m_scoresImgs.Length; i++)
		{
			if (i < scoresStr.Length)
			{
				m_scoresImgs[i].transform.gameObject.SetActive(true);
				int d = int.Parse(scoresStr.Substring(i, 1));
				m_scoresImgs[i].sprite = m_numbers[d];
			}
			else
			{
				m_scoresImgs[i].transform.gameObject.SetActive(false);
			}
		}
	}

	private void printScoresWinDead(int scores, UnityEngine.UI.Image[] slots)
	{
		for (int i = 0; i < slots.Length; i++) 
		{
			slots[i].transform.gameObject.SetActive(false);		
		}
		string scoresStr = "" + scores;
		// Only the first three characters are kept, so at most three slots are used.
		if (scoresStr.Length > 3)
			scoresStr = scoresStr.Substring (0, 3);
	

		int counter = 0;
		// Digits are written in reverse, so slot 0 holds the last digit: 42 gives slot 0 = 2 and
		// slot 1 = 4. The indices activated, 0 to length-1, are the same ones assigned.
		for (int i = scoresStr.Length - 1; i >= 0; i--) 
		{
			slots[i].transform.gameObject.SetActive(true);
			int d = int.Parse(scoresStr.Substring(i, 1));
			slots[counter].sprite = m_numbersSmall[d];
			counter++;		
		}
	}

	private void showMedals(int score, int bestScore)
	{
		m_medalSlot.transform.gameObject.SetActive (true);
		// With a best of 10, a score of 11 shows medal 0, 9 shows medal 1, 8 shows medal 2, and
		// any other score hides the slot; a score of 0 never earns medal 1 or 2.
		if (score > bestScore) 
		{
			m_medalSlot.sprite = m_medals [0];
		} 
		else if (score == bestScore -1 && score != 0)
		{
			m_medalSlot.sprite = m_medals [1];
		}
		else if (score == bestScore -2 && score != 0)
		{
			m_medalSlot.sprite = m_medals [2];
		}
		else
		{
			m_medalSlot.transform.gameObject.SetActive(false);
		}
	}

	private void hideScoresPanel()
	{
		for(int i = 0; i < m_scoresImgs.Length; i++)
		{
			m_scoresImgs[i].transform.gameObject.SetActive(false);
		}
	}

	private void saveBestScore(int bestScore, string filename)
	{
		// Overwrites the whole file with a single best element, which loadBestScore reads back.
		StreamWriter sw = new StreamWriter(filename);
		sw.WriteLine ("<?xml version='1.0' encoding='windows-1251'?>");
		sw.WriteLine ("<scores>");
		sw.WriteLine ("<best>" + bestScore + "</best>");
		sw.WriteLine ("</scores>");
		sw.Close ();
	}
	
	private int loadBestScore(string filename)
	{
		// Stays 0 when the file is missing, unreadable or malformed, or lacks a leading best
		// element, because every exception is swallowed.
		int bestScore = 0;

		try
		{
			StreamReader sr = new StreamReader (filename);
			string text = sr.ReadToEnd ();
			sr.Close ();

			XmlDocument xmlDoc = new XmlDocument ();
			// With no resolver set, external references in the file are not fetched.
			xmlDoc.XmlResolver = null;
			xmlDoc.LoadXml (text);

			XmlNodeList nodelist = xmlDoc.GetElementsByTagName ("scores");
			// Only the first child of the first scores element is checked.
			XmlNodeList scores = nodelist[0].ChildNodes;

			if (scores.Count > 0) 
			{
				if (scores[0].Name == "best") 
				{
					bestScore = int.Parse(scores[0].InnerText);
				}
			}
		}
		catch {}
		return bestScore;
	}
}
