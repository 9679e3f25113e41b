using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using UnityEngine;
using Xunit;

//GooglePlay's jobs in Debian's chromium, against the stand-in console, as the example joins them
public class GooglePlayTests
{
	/// <summary>
	/// Shared by every test in the class, so its Records hold the lines of all the tests run so
	/// far.
	/// </summary>
	static readonly PlayConsole console;

	//the host's part: start the console on a free port and point GooglePlay and Unity's dataPath at this machine
	static GooglePlayTests(){
		// Port 0 makes the system pick a free loopback port. It is read and released at once so
		// that the console can bind it.
		TcpListener free = new TcpListener(IPAddress.Loopback, 0);
		free.Start();
		int port = ((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		console = new PlayConsole(port);
		GooglePlay.loginPage = console.LoginPage;
		GooglePlay.baseUrl = console.ConsolePage;
		// Walks four folders up from the test binaries' folder to reach the project's
		// src/normally_drunk, where AppStore/ is.
		Application.dataPath = Path.GetFullPath(AppContext.BaseDirectory+"../../../../src/normally_drunk");
	}

	static IWebDriver Browser(){
		ChromeOptions defaultOptions = new ChromeOptions();
		defaultOptions.AddArgument("--start-maximized");
		return new ChromeDriver(defaultOptions);
	}

	static IWebDriver SignedIn(){
		IWebDriver driver = Browser();
		GooglePlay.Login(driver);
		return driver;
	}

	//what the console recorded of an app, in the order it came
	static string[] Recorded(string app){
		// The leading space and trailing colon keep an app's lines apart from those of another app
		// whose name only starts the same.
		return console.Records.Where(r => r.Contains(" com.ValleRel."+app+": ")).ToArray();
	}

	static string Uploaded(string app, string slot, string file){
		// The expected byte count is read from the file on disk, so the check follows the file's
		// size as it is.
		return "upload com.ValleRel."+app+": "+slot+" "+file+" "+new FileInfo(Application.dataPath+"/AppStore/"+file).Length+" bytes";
	}

	static string[] Listing(string app, string title, string description){
		return new[]{Uploaded(app, "icon", "icon.png"), Uploaded(app, "screenshot", "shot1.png"), Uploaded(app, "screenshot", "shot2.png"),
			"listing com.ValleRel."+app+": title="+title+", description="+description
			+", type=Games, category=Cards & Casino, rating=Medium maturity, content rating accepted=on"};
	}

	//an app is on the console once created from its title; its name is the title's letters in lower case
	static void CreateAndUploadAPK(string title){
		IWebDriver driver = SignedIn();
		GooglePlay.CreateApplication(driver, title);
		// The package name equals the lower-cased title only when the title has nothing but
		// letters and digits, as in "Upload" and "Update".
		GooglePlay.UploadAPK(driver, title.ToLower());
		driver.Quit();
	}

	[Fact]
	public void UploadAPKUploadsTheFirstAPK(){
		CreateAndUploadAPK("Upload");
		Assert.Equal(new[]{"create com.ValleRel.upload: title=Upload", Uploaded("upload", "apk", "slots.apk")}, Recorded("upload"));
	}

	[Fact]
	public void CreateApplicationCreatesTheAppThatUploadAPKThenFills(){
		IWebDriver driver = SignedIn();
		GooglePlay.CreateApplication(driver, "Normally Drunk");
		GooglePlay.UploadAPK(driver, "normallydrunk", true);
		driver.Quit();
		Assert.Equal(new[]{"create com.ValleRel.normallydrunk: title=Normally Drunk", Uploaded("normallydrunk", "apk", "slots.apk")}, Recorded("normallydrunk"));
	}

	[Fact]
	public void PublishCreatesUploadsPricesListsAndPublishesANewApp(){
		GooglePlay.Publish("publish", "Publish", "Spin the reels.", "casino");
		// The page offers 141 country boxes, so 140 with "(not Korea)" means every country except
		// Korea was checked.
		Assert.Equal(new[]{"create com.ValleRel.publish: title=Publish", Uploaded("publish", "apk", "slots.apk"), "pricing com.ValleRel.publish: 140 countries (not Korea), price=Free, tablets and mobile=on"}
			.Concat(Listing("publish", "Publish", "Spin the reels.")).Append("publish com.ValleRel.publish: published").OrderBy(r => r), Recorded("publish").OrderBy(r => r));
	}

	[Fact]
	public void UpdatePublishesANewAPKAndTheListing(){
		CreateAndUploadAPK("Update");
		GooglePlay.Update("update", "Slots 2", "New reels.", "casino");
		// slots.apk is listed twice: once from CreateAndUploadAPK and once from Update. Only the
		// live line names Production.
		Assert.Equal(new[]{"create com.ValleRel.update: title=Update", Uploaded("update", "apk", "slots.apk"), Uploaded("update", "apk", "slots.apk"), "live com.ValleRel.update: slots.apk on Production"}
			.Concat(Listing("update", "Slots 2", "New reels.")).OrderBy(r => r), Recorded("update").OrderBy(r => r));
	}

	[Fact]
	public void AnAppNotOnTheConsoleIsNotUpdated(){
		// The console has no app named noapp and draws only a notice in its place, so the job is
		// expected to time out waiting for the app's page and to record nothing.
		Assert.Throws<WebDriverTimeoutException>(() => GooglePlay.Update("noapp", "Slots", "Spin the reels.", "casino"));
		Assert.Empty(Recorded("noapp"));
	}

	//a page whose paragraph appears and whose input is shown and enabled half a second after it loads
	static IWebDriver HelperPage(){
		IWebDriver driver = Browser();
		// The paragraph and the late input appear only after 500 ms, so a plain lookup right after
		// loading would miss them, while the 5-second waits succeed.
		driver.Navigate().GoToUrl("data:text/html,<div>text</div><button onclick=\"this.textContent='clicked'\">click</button>"
			+"<input id=late hidden disabled><input id=hidden hidden><input id=disabled disabled>"
			+"<script>setTimeout(()=>{document.body.append(document.createElement('p'));late.hidden=late.disabled=false},500)</script>");
		return driver;
	}

	[Fact]
	public void DomHelpersActOnTheirElementAndWaitForIt(){
		IWebDriver driver = HelperPage();
		IJavaScriptExecutor jsExecutor = driver as IJavaScriptExecutor;
		GooglePlay.WaitForXpathExists("//p", driver, 5);
		Assert.NotNull(driver.FindElement(By.XPath("//p")));
		GooglePlay.WaitForXpathVisibleAndEnabled("//input[@id='late']", driver, 5);
		Assert.True(GooglePlay.IsVisibleAndEnabledByXPath("//input[@id='late']", driver));
		// The JSTo helpers return script text that only takes effect once run through the
		// executor. "//div" acts on the first div, the one holding "text".
		jsExecutor.ExecuteScript(GooglePlay.JSToDisableByXPath("//div"));
		Assert.False(GooglePlay.IsVisibleAndEnabledByXPath("//div", driver));
		jsExecutor.ExecuteScript(GooglePlay.JSToEnableByXPath("//div"));
		Assert.True(GooglePlay.IsVisibleAndEnabledByXPath("//div", driver));
		jsExecutor.ExecuteScript(GooglePlay.JSToResizeByXPath("//div", 120, 30));
		Assert.Equal(new Size(120, 30), driver.FindElement(By.XPath("//div")).Size);
		jsExecutor.ExecuteScript(GooglePlay.JSToClickByXPath("//button"));
		Assert.Equal("clicked", driver.FindElement(By.XPath("//button")).Text);
		driver.Quit();
	}

	[Fact]
	public void WaitForXpathVisibleAndEnabledTimesOutOnAHiddenOrDisabledElement(){
		IWebDriver driver = HelperPage();
		// These two inputs never change, so a 1-second timeout is enough to see the wait fail.
		Assert.Throws<WebDriverTimeoutException>(() => GooglePlay.WaitForXpathVisibleAndEnabled("//input[@id='hidden']", driver, 1));
		Assert.Throws<WebDriverTimeoutException>(() => GooglePlay.WaitForXpathVisibleAndEnabled("//input[@id='disabled']", driver, 1));
		driver.Quit();
	}
}
