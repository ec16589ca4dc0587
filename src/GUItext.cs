/*
 * Shows an equirectangular image on the scene object named "PanoramaSphere", loaded from a file
 * path given on the command line at start or downloaded from a theta360.com page. dispmode drives
 * the on-screen GUI: 0 shows nothing, 1 shows the URL entry dialog, and 2 shows the dialogtext
 * status box. GetURL and GetTexture run in sequence as coroutines, update dialogtext and finally
 * set dispmode back to 0. Every dialog and the cursor are drawn twice, once in each half of the
 * screen.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;

[Serializable]
public class GUItext : UnityEngine.MonoBehaviour {

	public string urltext;
	/// <summary>
	/// 0 hides the GUI, 1 shows the URL entry dialog, 2 shows the status box. Update, OnGUI and
	/// both coroutines change it.
	/// </summary>
	public int dispmode;
	public string dialogtext;
	public UnityEngine.Texture2D CursorTexture;
	public bool dispCursor;
	public int textureSize_x;
	public int textureSize_y;


	// Use this for initialization
	public virtual void Start () {
		dispmode = 0;
		dispCursor = false;
		// The system cursor stays hidden, and OnGUI draws CursorTexture in both halves when
		// dispCursor is set.
		UnityEngine.Screen.showCursor = false;
		CheckCommandline();
	}

	public virtual void CheckCommandline () {
		var args = Environment.GetCommandLineArgs();
		for (var i = 1; i < args.Length; i++) {
			// The first argument not starting with "-" is taken as the image path and the scan
			// stops there.
			if(!args[i].StartsWith("-")){
				loadTextureFile(args[i]);
				break;
			}
			// Each listed option also skips its value, through this increment plus the loop's own.
			// For "-logfile log.txt pic.jpg", i moves to log.txt here and the loop then moves it
			// to pic.jpg, so the log name is not loaded as an image.
			if(args[i].ToLower() == "-executemethod")i++;
			if(i < args.Length && args[i].ToLower() == "-exportpackage")i++;
			if(i < args.Length && args[i].ToLower() == "-logfile")i++;
			if(i < args.Length && args[i].ToLower() == "-projectpath")i++;
		}
	} 

	public virtual void loadTextureFile(string fname) {
		var sphere = UnityEngine.GameObject.Find("PanoramaSphere");
		// Any exception, such as a missing file or no PanoramaSphere object, is swallowed and the
		// current texture stays.
		try {
			var fs = new System.IO.FileStream(fname, System.IO.FileMode.Open);
			var reader = new System.IO.BinaryReader(fs);
			var bin = reader.ReadBytes((int)reader.BaseStream.Length);
			reader.Close();

			var tex = new UnityEngine.Texture2D(0, 0);
			// LoadImage decodes the bytes and resizes the 0x0 texture to the image's size.
			tex.LoadImage(bin);
			sphere.renderer.material.mainTexture = tex; 
			sphere.renderer.material.mainTexture.wrapMode = UnityEngine.TextureWrapMode.Repeat;
			dispmode = 0;
		} catch (Exception){}
	} 

	// Update is called once per frame
	public virtual void  Update () {
		// This only leaves mode 0; in modes 1 and 2 OpenGUI changes nothing.
		if(UnityEngine.Input.anyKey)OpenGUI();
	}

	public virtual void OpenGUI() {
		if(dispmode == 0)dispmode = 1;
	}

	public virtual void OnGUI () {

		// Initialize
		var center = UnityEngine.Screen.width/2;
		// Each eye's dialog is centred a fifth of the screen width either side of the middle. At
		// 1920 wide the centres are 560 and 1360.
		var dialog_x = (int)(center - UnityEngine.Screen.width/4.8f);
		var dialog_x2 = (int)(center + UnityEngine.Screen.width/4.8f);
		var dialog_y = UnityEngine.Screen.height/2;
		var label = (string)null;
		var	res = 0;
		var	res2 = 0;
		var	btn = false;
		var btn2 = false;


		switch (dispmode){

		case 0:
			// nothing
			dispCursor = false;
			break;

		case 1:

			// openURL
			dispCursor = true;
			label = "Enter theta360.com url";
			UnityEngine.GUI.Label (new UnityEngine.Rect(dialog_x-170,dialog_y-45,340,30),label);
			UnityEngine.GUI.Label (new UnityEngine.Rect(dialog_x2-170,dialog_y-45,340,30),label);
			urltext = UnityEngine.GUI.TextField(new UnityEngine.Rect(dialog_x-170,dialog_y-15,220,30), urltext, 256);
			// Both fields edit the same urltext, so text typed in one half also appears in the
			// other.
			urltext = UnityEngine.GUI.TextField(new UnityEngine.Rect(dialog_x2-170,dialog_y-15,220,30), urltext, 256);
			label = "Load";
			btn = UnityEngine.GUI.Button(new UnityEngine.Rect(dialog_x-170+220,dialog_y-15,60,30),label);
			// The right-hand button is drawn only when the left one was not pressed, so a click on
			// either one counts.
			if(!btn){
				btn = UnityEngine.GUI.Button(new UnityEngine.Rect(dialog_x2-170+220,dialog_y-15,60,30),label);
			}
			label = "Close";
			btn2 = UnityEngine.GUI.Button(new UnityEngine.Rect(dialog_x-170+280,dialog_y-15,60,30),label);
			if(!btn2){
				btn2 = UnityEngine.GUI.Button(new UnityEngine.Rect(dialog_x2-170+280,dialog_y-15,60,30),label);
			}

			if(btn){
				// A bare ID is turned into a full URL before GetURL starts, and the dialog
				// switches to the status box.
				urltext = ExtractURL(urltext);
				StartCoroutine (GetURL (urltext));
				dialogtext = "Fetching html...";
				dispmode = 2;
			}
			
			if(btn2)dispmode = 0;

			break;

		case 2:
			// ダイアログボックスの表示
			dispCursor = false;
			UnityEngine.GUI.Box (new UnityEngine.Rect(dialog_x-100,dialog_y-15,200,30), dialogtext);
			UnityEngine.GUI.Box (new UnityEngine.Rect(dialog_x2-100,dialog_y-15,200,30), dialogtext);
			break;
		}

		// カーソルの表示
		if(dispCursor){
			res = (int)(UnityEngine.Input.mousePosition.x);
			res2 = (int)(UnityEngine.Screen.height - UnityEngine.Input.mousePosition.y);
			// The y value is flipped because Input measures from the bottom-left and GUI from the
			// top-left. Nothing is drawn while the pointer is off screen.
			if(res>= 0 && res2 >= 0 && res < UnityEngine.Screen.width && res2 < UnityEngine.Screen.height){
				// The offset is taken from the nearer dialog centre and then applied to both
				// centres. At width 1920, x=600 is nearer 560, which gives an offset of 40, so
				// cursors are drawn at 600 and 1400.
				if(UnityEngine.Mathf.Abs(res - dialog_x) < UnityEngine.Mathf.Abs(res - dialog_x2))res -= dialog_x;
				else res -= dialog_x2;
				res2 -= dialog_y;
				UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(dialog_x+res,dialog_y+res2,36,36),CursorTexture);
				UnityEngine.GUI.DrawTexture(new UnityEngine.Rect(dialog_x2+res,dialog_y+res2,36,36),CursorTexture);
			}
		}
	}

	public virtual string ExtractURL(string url) {
		var rgx = new Regex("^[0-9a-zA-Z]+$");
		if(rgx.IsMatch(url))url = "https://theta360.com/s/"+url;
		return url;
	}


	public virtual IEnumerator GetURL(string url){
	    var www = new UnityEngine.WWW( url );
	    yield return www;

	    var htmltext = www.text;
		// This captures the value attribute of a tag whose name="equirectanglar" comes before
		// value within the same tag.
		var rgx = new Regex("<[^>]*name=\"equirectanglar\"[^>]*value=\"(?<urlvalue>.*?)\"");
		var mch = rgx.Match(htmltext);
		if( mch.Success ){
			var textureurl = mch.Groups["urlvalue"].Value;
			// On success, GetTexture takes over mode 2. Otherwise the box shows ERROR for two
			// seconds and then closes.
			if(textureurl != string.Empty){
				StartCoroutine (GetTexture(textureurl));
				dialogtext = "Fetching equirectanglar(0%)...";
				dispmode = 2;
				yield break;
			}
		}
		dialogtext = "ERROR";
		dispmode = 2;
		yield return new UnityEngine.WaitForSeconds(2);
		dispmode = 0;
	}

	public virtual IEnumerator GetTexture(string url){
	    var www = new UnityEngine.WWW( url );
		// Progress is polled once a second, so completion can be noticed up to a second late.
		while(www.isDone == false){
		    yield return new UnityEngine.WaitForSeconds(1);
		    dialogtext = "Fetching equirectanglar("+UnityEngine.Mathf.Round(www.progress*100)+"%)...";
		}

	    var sphere = UnityEngine.GameObject.Find("PanoramaSphere");
		// On a failed download the box shows ERROR for two seconds and the sphere keeps its old
		// texture.
		if(www.error != null){
			dialogtext = "ERROR";
			yield return new UnityEngine.WaitForSeconds(2);
			dispmode = 0;
			yield break;
		}
		sphere.renderer.material.mainTexture = www.texture; 
		sphere.renderer.material.mainTexture.wrapMode = UnityEngine.TextureWrapMode.Repeat;
		dispmode = 0;
	}
}
