// Stands in for the Unity engine: renderers, Canvas, Animator (keeps its parameters) and AudioSource (plays a clip for its length of simulated time).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		public Material material { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public int sortingOrder { get; set; }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class Canvas : Behaviour { }

	public class Animator : Behaviour
	{
		Dictionary<int, bool> m_params = new Dictionary<int, bool>();

		public static int StringToHash(string name)
		{
			int h = 17;
			foreach (char c in name) h = unchecked(h * 31 + c);
			return h;
		}
		public void SetBool(int id, bool value) { m_params[id] = value; }
		public bool GetBool(int id) { bool v; return m_params.TryGetValue(id, out v) && v; }
	}

	public class AudioSource : Behaviour
	{
		double m_endTime = -1;
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool mute { get; set; }
		public bool loop { get; set; }
		public bool isPlaying { get { return m_endTime >= 0 && (loop || Host.s_time < m_endTime); } }

		public void Play()
		{
			if (clip == null) return;
			// The end time ignores pitch, unlike Unity, where a pitch of 2 finishes the clip in
			// half its length.
			m_endTime = Host.s_time + clip.length;
			Host.Record("sound " + clip.name);
		}
	}
}
