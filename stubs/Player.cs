// A plain stand-in for the Unity player, and the program's start: it sets up the scene
// (PanoramaSphere and the GUItext script), calls Start, then runs about fifty frames a second,
// each taking at most one input line. README.md lists the input lines and what it prints.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Player {

	public static void Main() {
		var sphere = new GameObject("PanoramaSphere");
		var script = new GUItext();
		script.urltext = "";
		script.dialogtext = "";
		script.CursorTexture = new Texture2D(36, 36);
		var input = new BlockingCollection<string>();
		new Thread(() => {
			var read = (string)null;
			while((read = Console.ReadLine()) != null)input.Add(read);
			input.CompleteAdding();
		}).Start();

		script.Start();
		var last = (string)null;
		while(true){
			var line = (string)null;
			input.TryTake(out line);
			var words = (line ?? "").Split(' ', 2);
			Input.anyKey = line == "key";
			if(words[0] == "type")GUI.typed = words[1];
			if(words[0] == "click")GUI.clicked = words[1];
			if(words[0] == "mouse"){
				var xy = words[1].Split(' ');
				Input.mousePosition = new Vector3 { x = float.Parse(xy[0]), y = Screen.height - float.Parse(xy[1]) };
			}

			script.Update();
			script.RunCoroutines();
			GUI.lines.Clear();
			script.OnGUI();
			GUI.typed = null;
			GUI.clicked = null;

			var tex = sphere.renderer.material.mainTexture;
			var frame = "sphere "+(tex == null ? "none" : tex.width+"x"+tex.height);
			foreach(var drawn in GUI.lines)frame += "\n"+drawn;
			if(frame != last)Console.WriteLine(frame);
			last = frame;
			if(line == null && input.IsCompleted && script.dispmode != 2)break;
			Thread.Sleep(20);
		}
	}
}
