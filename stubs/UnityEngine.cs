// A plain stand-in for the Unity engine, which this machine lacks: only the members that
// src/GUItext.cs calls. Nothing is drawn; each GUI call adds a line to GUI.lines, which the
// player (stubs/Player.cs) prints. WWW fetches for real, and coroutines run once a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;

namespace UnityEngine {

	public class MonoBehaviour {
		List<IEnumerator> routines = new List<IEnumerator>();

		public void StartCoroutine(IEnumerator routine) {
			if(routine.MoveNext())routines.Add(routine);
		}

		// Called by the player once a frame: resumes each routine whose wait is over.
		public void RunCoroutines() {
			foreach(var routine in routines.ToArray()){
				var wait = routine.Current as WaitForSeconds;
				var www = routine.Current as WWW;
				if((wait != null && DateTime.Now < wait.until) || (www != null && !www.isDone))continue;
				if(!routine.MoveNext())routines.Remove(routine);
			}
		}
	}

	public class WaitForSeconds {
		public DateTime until;

		public WaitForSeconds(float seconds) {
			until = DateTime.Now.AddSeconds(seconds);
		}
	}

	public class WWW {
		MemoryStream data = new MemoryStream();
		long length;
		public volatile bool isDone;
		public string error;

		public WWW(string url) {
			new Thread(() => {
				try {
					using var client = new HttpClient();
					using var response = client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead).Result;
					response.EnsureSuccessStatusCode();
					length = response.Content.Headers.ContentLength ?? 0;
					response.Content.ReadAsStream().CopyTo(data);
				} catch (Exception e){
					// A fetch that fails, or answers with an error status, ends done with its error and no bytes.
					error = e.Message;
					data.SetLength(0);
				}
				isDone = true;
			}).Start();
		}

		public float progress {
			get { return length > 0 ? (float)data.Length/length : 0; }
		}

		public string text {
			get { return Encoding.UTF8.GetString(data.ToArray()); }
		}

		// An empty texture when the bytes are no image.
		public Texture2D texture {
			get {
				var tex = new Texture2D(0, 0);
				try {
					tex.LoadImage(data.ToArray());
				} catch (Exception){}
				return tex;
			}
		}
	}

	public enum TextureWrapMode { Repeat }

	public class Texture {
		public int width;
		public int height;
		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) {
			this.width = width;
			this.height = height;
		}

		// Only the size is read; bytes that are no image throw.
		public void LoadImage(byte[] data) {
			var info = SixLabors.ImageSharp.Image.Identify(data);
			if(info == null)throw new ArgumentException("not an image");
			width = info.Width;
			height = info.Height;
		}
	}

	public class GameObject {
		static Dictionary<string, GameObject> objects = new Dictionary<string, GameObject>();
		public Renderer renderer = new Renderer();

		public GameObject(string name) {
			objects[name] = this;
		}

		public static GameObject Find(string name) {
			return objects.GetValueOrDefault(name);
		}
	}

	public class Renderer {
		public Material material = new Material();
	}

	public class Material {
		public Texture mainTexture;
	}

	public static class Screen {
		public static int width = 1920;
		public static int height = 1080;
		public static bool showCursor;
	}

	public static class Input {
		public static bool anyKey;
		public static Vector3 mousePosition;
	}

	public struct Vector3 {
		public float x;
		public float y;
	}

	// Only printed, so only its text is kept.
	public struct Rect {
		string text;

		public Rect(float x, float y, float width, float height) {
			text = "("+x+","+y+","+width+","+height+")";
		}

		public override string ToString() {
			return text;
		}
	}

	public static class Mathf {
		public static int Abs(int value) {
			return Math.Abs(value);
		}

		public static float Round(float value) {
			return (float)Math.Round(value);
		}
	}

	public static class GUI {
		// What the player puts in for this frame, and the lines that this frame's calls add.
		public static string typed;
		public static string clicked;
		public static List<string> lines = new List<string>();

		public static void Label(Rect position, string text) {
			lines.Add("label "+position+" "+text);
		}

		public static void Box(Rect position, string text) {
			lines.Add("box "+position+" "+text);
		}

		public static string TextField(Rect position, string text, int maxLength) {
			if(typed != null){
				text = typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
				typed = null;
			}
			lines.Add("field "+position+" "+text);
			return text;
		}

		public static bool Button(Rect position, string text) {
			lines.Add("button "+position+" "+text);
			if(clicked != text)return false;
			clicked = null;
			return true;
		}

		public static void DrawTexture(Rect position, Texture image) {
			lines.Add("texture "+position);
		}
	}
}
