using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SODA;
using UnityEngine;
using Xunit;

public class AudioTests
{
	// One pair of elem1 at the bottom left, a group of four elem2 at the top left, everything else alone.
	static readonly string[] Board = {
		"elem2 elem2 elem3 elem4 elem3",
		"elem2 elem2 elem4 elem3 elem4",
		"elem3 elem4 elem3 elem4 elem3",
		"elem1 elem1 elem4 elem3 elem1",
	};

	internal static LevelDataMapUtil StartBoard(int level, int moves, string goals, params KeyValuePair<string, string[]>[] blockers)
	{
		List<KeyValuePair<string, string[]>> layers = new List<KeyValuePair<string, string[]>> { TestLevels.Layer("elem", Board) };
		layers.AddRange(blockers);
		TestLevels.Write(level, moves, "1,1,1,1,0,0,0", goals, layers.ToArray());
		return TestLevels.Start(level);
	}

	static List<AudioSource> Pool()
	{
		return (List<AudioSource>)typeof(AudioManager).GetField("mSfxAudioSourcePool", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AudioManager.instance);
	}

	static AudioSource Music()
	{
		return (AudioSource)typeof(AudioManager).GetField("mMusicAudioSource", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AudioManager.instance);
	}

	[Fact]
	public void TheLevelPlaysItsMusicAndEachTapItsSounds()
	{
		StartBoard(272, 10, "0,0,0,5,0,0", TestLevels.Layer("ice", ". . . . .", ". . . . .", ". . . . .", "ice1 . . . ."));
		Assert.Contains("sound music_ingame", Host.Records);
		Assert.True(Music().isPlaying && Music().loop);

		// a lone piece, then the pair over the ice, then the four (fallen a row) that make a booster
		Host.Records.Clear();
		TestGame.Tap(4, 0);
		Assert.Equal(new List<string> { "sound clickwrong" }, Host.Records);

		Host.Records.Clear();
		TestGame.Tap(0, 0);
		Assert.Equal("sound click", Host.Records[0]);
		Assert.Contains("sound ice_removed_1", Host.Records);
		Assert.Contains("sound landed1", Host.Records);

		Host.Records.Clear();
		TestGame.Tap(0, 2);
		Assert.Equal("sound click", Host.Records[0]);
		Assert.Contains("sound item_created", Host.Records);

		Host.Records.Clear();
		InfoScript.CreateAndShow(GameObject.Find("Canvas").transform);
		Host.Run(0.2f);
		Assert.Equal(new List<string> { "sound popup" }, Host.Records);
	}

	[Fact]
	public void ThePoolStealsRoundRobinWhenAllThirtyAreBusy()
	{
		StartBoard(272, 10, "0,0,0,5,0,0");
		Host.Run(1f);
		List<AudioSource> pool = Pool();
		Assert.Equal(30, pool.Count);

		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try {
			for (int i = 0; i < 30; i++) {
				AudioManager.instance.PlayClickSound();
			}
			Assert.Equal("", output.ToString());
			Assert.All(pool, s => Assert.True(s.isPlaying && s.clip.name == "click"));
			AudioManager.instance.PlayWinSound();
			AudioManager.instance.PlayFailSound();
			Assert.Contains("Audio Source Pool passed limit of 30", output.ToString());
			Assert.Equal(new[] { "win", "fail", "click" }, pool.Take(3).Select(s => s.clip.name));

			// the thirty-first steal comes round to the first source again
			for (int i = 0; i < 28; i++) {
				AudioManager.instance.PlayClickSound();
			}
			AudioManager.instance.PlayButtonSound();
			Assert.Equal(new[] { "button", "fail" }, pool.Take(2).Select(s => s.clip.name));
		} finally {
			Console.SetOut(console);
		}

		// once the clips are over, the first free source is taken again
		Host.Run(1f);
		AudioManager.instance.PlayWinSound();
		Assert.Equal("win", pool[0].clip.name);
		Assert.True(pool.Skip(1).All(s => !s.isPlaying));
	}

	[Fact]
	public void SoundAndMusicMuteEachTheirOwnSources()
	{
		StartBoard(272, 10, "0,0,0,5,0,0");
		AudioManager.instance.SetSoundMute(true);
		Assert.All(Pool(), s => Assert.True(s.mute));
		Assert.False(Music().mute);
		AudioManager.instance.SetMusicMute(true);
		Assert.True(Music().mute);
		AudioManager.instance.SetSoundMute(false);
		Assert.All(Pool(), s => Assert.False(s.mute));
		Assert.True(Music().mute);
	}
}
