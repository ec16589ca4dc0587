/*
 * Runs the built player as a separate dotnet process, writes input lines to it and checks the
 * frames it prints. All tests share one temporary working folder and one local HTTP server, both
 * set up once through static fields. The server sends its bodies slowly, so tests can see loading
 * states and percentages between frames. Run returns only after the player has read all input,
 * quit and exited with code 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using Xunit;

public class PlayerTests {

	/// <summary>
	/// The player's working directory, so image files written here are found by bare names such as
	/// "pano.png".
	/// </summary>
	static string Folder = Directory.CreateTempSubdirectory().FullName;
	static string Server = Serve();

	// Runs the built player, as a person would, and returns what it prints.
	static string Run(string input, params string[] args) {
		var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = Folder };
		start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "GUItext.dll"));
		foreach(var arg in args)start.ArgumentList.Add(arg);
		using var player = Process.Start(start);
		player.StandardInput.Write(input);
		// Closing standard input ends the player's input stream, which lets its frame loop stop
		// once nothing else keeps it running.
		player.StandardInput.Close();
		var output = player.StandardOutput.ReadToEnd();
		player.WaitForExit();
		Assert.Equal(0, player.ExitCode);
		return output;
	}

	// Serves pano.png and "page/NAME", a page whose value is NAME, 8000 bytes each 0.7 seconds, so
	// that "Fetching html..." and the percentage show; any other name is not found.
	static string Serve() {
		// Binding port 0 lets the system choose a free port; the probe then releases it so the
		// HttpListener can claim that port.
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		var root = "http://127.0.0.1:"+((IPEndPoint)probe.LocalEndpoint).Port+"/";
		probe.Stop();
		var listener = new HttpListener();
		listener.Prefixes.Add(root);
		listener.Start();
		var png = new MemoryStream();
		// The image is blank, and only its size matters, since the stubbed LoadImage reads only
		// the width and height.
		new Image<Rgb24>(4000, 2000).SaveAsPng(png);
		new Thread(() => {
			while(true){
				var context = listener.GetContext();
				var name = context.Request.Url.AbsolutePath;
				// Substring(6) drops "/page/", so "/page/pano.png" yields a page whose value is
				// root plus "pano.png", the panorama this server also serves.
				var body = name == "/pano.png" ? png.ToArray() : name.StartsWith("/page/") ? System.Text.Encoding.UTF8.GetBytes($"<input type=\"hidden\" name=\"equirectanglar\" value=\"{root}{name.Substring(6)}\">") : new byte[0];
				// An empty body gets a 404 status, which makes the stubbed WWW set its error.
				if(body.Length == 0)context.Response.StatusCode = 404;
				context.Response.ContentLength64 = body.Length;
				// With a 700 ms pause before each 8000-byte chunk, the player's progress is 0%
				// before the first chunk arrives.
				for(var i = 0; i < body.Length; i += 8000){
					Thread.Sleep(700);
					context.Response.OutputStream.Write(body, i, Math.Min(8000, body.Length - i));
				}
				context.Response.Close();
			}
		}) { IsBackground = true }.Start();
		return root;
	}

	[Fact]
	public void CommandLineImageIsShown() {
		new Image<Rgb24>(64, 32).SaveAsPng(Path.Combine(Folder, "pano.png"));
		Assert.Equal("sphere 64x32\n", Run("", "-logfile", "x.log", "pano.png"));
	}

	[Fact]
	public void BadImageOrEmptyArgumentLeavesSphereEmpty() {
		File.WriteAllText(Path.Combine(Folder, "bad.png"), "no image");
		Assert.Equal("sphere none\n", Run("", "bad.png"));
		Assert.Equal("sphere none\n", Run("", "", "bad.png"));
	}

	[Fact]
	public void DialogAndCursorShowInBothEyesAndCloseShutsIt() {
		var output = Run("mouse 600 540\nkey\nclick Close\n");
		// The two eyes are drawn 800 pixels apart.
		foreach(var x in new[] { 0, 800 }){
			Assert.Contains($"label ({390 + x},495,340,30) Enter theta360.com url\n", output);
			Assert.Contains($"field ({390 + x},525,220,30) \n", output);
			Assert.Contains($"button ({610 + x},525,60,30) Load\n", output);
			Assert.Contains($"button ({670 + x},525,60,30) Close\n", output);
			// The player flips y, so 1080 - 540 puts the cursor at 540.
			Assert.Contains($"texture ({600 + x},540,36,36)\n", output);
		}
		Assert.EndsWith("\nsphere none\n", output);
	}

	[Fact]
	public void PointerOutsideScreenIsNotDrawnAndFieldsKeep256Characters() {
		// A y of 2000 flips to 1080 - 2000 = -920, which is off screen.
		var output = Run("mouse 600 2000\nkey\ntype "+new string('a', 300)+"\n");
		Assert.DoesNotContain("texture", output);
		Assert.Contains("field (390,525,220,30) "+new string('a', 256)+"\n", output);
		Assert.Contains("field (1190,525,220,30) "+new string('a', 256)+"\n", output);
	}

	[Fact]
	public void LinkLoadsPanoramaShowingProgress() {
		var output = Run("key\ntype "+Server+"page/pano.png\nclick Load\n");
		Assert.Contains("box (460,525,200,30) Fetching html...\nbox (1260,525,200,30) Fetching html...\n", output);
		Assert.Contains("Fetching equirectanglar(0%)...", output);
		Assert.Matches(@"Fetching equirectanglar\([1-9][0-9]%\)", output);
		Assert.EndsWith("\nsphere 4000x2000\n", output);
	}

	[Fact]
	public void MissingTextureOrEmptyFieldShowsErrorThenCloses() {
		foreach(var input in new[] { "key\ntype "+Server+"page/gone.png\nclick Load\n", "key\nclick Load\n" }){
			var watch = Stopwatch.StartNew();
			var output = Run(input);
			Assert.True(watch.Elapsed.TotalSeconds >= 2);
			Assert.Contains("box (460,525,200,30) ERROR\nbox (1260,525,200,30) ERROR\n", output);
			Assert.EndsWith("\nsphere none\n", output);
		}
	}

	[Fact]
	public void ExtractURLTurnsOnlyShareCodeIntoLink() {
		var script = new GUItext();
		// Both a bare share code and a full link give the same link.
		Assert.Equal("https://theta360.com/s/abc123", script.ExtractURL("abc123"));
		Assert.Equal("https://theta360.com/s/abc123", script.ExtractURL("https://theta360.com/s/abc123"));
	}
}
