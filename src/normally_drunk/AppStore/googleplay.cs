/*
 * Drives a Chrome browser through Selenium to sign in to a Google account and fill in pages of the
 * Google Play developer console. Publish runs Login, CreateApplication, UploadAPK,
 * PricingAndDistribution, PopulateStoreListing and GoLive in that order on one driver, and each
 * step relies on the page or session the previous one left. Update runs Login,
 * NavigateToExistingApp and PopulateStoreListing. Each page is reached by appending a section
 * anchor, appPrefix and the app name to baseUrl. Hidden file inputs are made visible with injected
 * JavaScript so Selenium can type local file paths into them, and fixed pauses come from waits
 * whose condition never holds.
 */
using System;
using OpenQA.Selenium;
using OpenQA.Selenium.Firefox;
using OpenQA.Selenium.Chrome;
using OpenQA.Selenium.Support.UI;
using UnityEngine;
/// <summary>
/// Google play.
/// Class that does autopublishing to Google Play
/// </summary>
public class GooglePlay
{
public static string loginPage = "https://accounts.google.com/ServiceLogin";//login url

/// <summary>
/// Every page address is this string followed by a section anchor, appPrefix and the app name;
/// CreateApplication uses it alone.
/// </summary>
public static string baseUrl = "https://play.google.com/apps/publish/v2/?dev_acc=YOUR_DEV_ACCOUNT_ID&pli=1";

/// <summary>
/// Section anchors appended to baseUrl: UploadAPK and NavigateToExistingApp use apkPage,
/// PopulateStoreListing uses marketPage, and PricingAndDistribution uses pricingPage.
/// </summary>
static string apkPage ="#ApkPlace";
static string marketPage = "#MarketListingPlace";
static string pricingPage = "#PricingPlace";
/// <summary>
/// Typed into the sign-in form by Login.
/// </summary>
static string username = "publisher@example.com";
static string password = "YOUR_PASSWORD";
/// <summary>
/// Placed between the section anchor and the app name, so each step must be given the part of the
/// name that follows this prefix.
/// </summary>
static string appPrefix = ":p=com.ValleRel.";//normally drunk 1: v=102; sudoku 2: v=104 ;safecracker 3: v=103
string currentApp = "Autogenerate";
 public GooglePlay (){
	}


    //publish a new app
    public static void Publish(string appName,string humanReadableName, string description, string theme) {
   	 	//initialize chrome driver
	 	ChromeOptions defaultOptions = new ChromeOptions();
	    defaultOptions.AddArgument("--start-maximized");
	    IWebDriver driver = new ChromeDriver(defaultOptions);
		Login(driver);
		// CreateApplication ends on the new app's APK upload step, which is why UploadAPK is told
		// alreadyOnPage and skips its own navigation.
		CreateApplication(driver, humanReadableName);
		UploadAPK(driver, appName, true);
		PricingAndDistribution(driver, appName);
		PopulateStoreListing(driver, appName, humanReadableName, description);
		// GoLive does not navigate; it looks for 'Ready to publish' on the page that
		// PopulateStoreListing's save left open.
		GoLive(driver, appName);
		
		driver.Quit();
    }
	//Update an existing app
	public static void Update(string appName,string humanReadableName, string description, string theme) {

		//initialize the chrome driver
	 	ChromeOptions defaultOptions = new ChromeOptions();
	    defaultOptions.AddArgument("--start-maximized");
	    IWebDriver driver = new ChromeDriver(defaultOptions);
		Login(driver);
		// Uploads the new build and presses publish; the store listing is then refilled in the
		// same session.
		NavigateToExistingApp( driver,  humanReadableName,  appName,  theme);
		PopulateStoreListing(driver, appName, humanReadableName, description);
	}
	//login to google
	public static void Login(IWebDriver driver){
		driver.Navigate().GoToUrl(loginPage);
		// Fields are found by element ID; Submit on the password field submits the form that
		// contains it, and nothing waits for the sign-in to finish.
		driver.FindElement(By.Id("Email")).SendKeys(username);
		driver.FindElement(By.Id("Passwd")).SendKeys (password);
		driver.FindElement(By.Id("Passwd")).Submit();
	}
	
	 /// <summary>
	 /// Opens the app's APK page, reveals the upload control and sends the local build. It then
	 /// waits up to 600 seconds for the second 'Publish now' button to be usable and clicks it
	 /// through JavaScript.
	 /// </summary>
	 public static void NavigateToExistingApp(IWebDriver driver, string humanReadableName,string appName, string theme){
		Debug.Log("human r: "+humanReadableName+" appname: "+appName);
		 driver.Navigate().GoToUrl(baseUrl+apkPage+appPrefix+appName);//got to the apk upload page of the game
		 // If the button is not there within 3 seconds, WebDriverTimeoutException propagates out
		 // of Update.
		 WaitForXpathExists("(//button/div[contains(text(),'Upload new APK')])", driver,3);
		 driver.FindElement(By.XPath("(//button/div[contains(text(),'Upload new APK')])")).Click();//click to unhide the  link element to upload the apk file

		 //wait for the inputs to get unhidden, then unhide them with js

		 WaitForXpathExists("(//input[@type='file'])[1]", driver,3);
		 Debug.Log("Unhiding inputs");
		 // Forces the first file input in document order to be visible, displayed and sized,
		 // because Selenium will not type into a hidden element; with no file input, thisNode is
		 // null and the script throws.
		 string script = "var iterator = document.evaluate(\"//input[@type='file']\", document, null, XPathResult.ORDERED_NODE_ITERATOR_TYPE, null );"
		 +"var thisNode = iterator.iterateNext();"
		 +"thisNode.style.visibility = 'visible'; thisNode.style.display = 'block'; thisNode.style.height = \"200px\"; thisNode.style.width = \"10px\"; thisNode.style.opacity = 1; thisNode.style.border = '1px solid red';"
		 ;//show the file inputs
		 Debug.Log(script);
		 // The cast succeeds for ChromeDriver; a driver without IJavaScriptExecutor would leave
		 // jsExecutor null.
		 var jsExecutor = driver as IJavaScriptExecutor;
		 jsExecutor.ExecuteScript(script);
		 //Wait for file inputs to be visible
		WaitForXpathVisibleAndEnabled("(//input[@type='file'])[1]", driver,3);
		 // Typing an absolute path into a file input is how Selenium uploads a file;
		 // Application.dataPath is the project's Assets folder.
		 driver.FindElement(By.XPath("(//input[@type='file'])[1]")).SendKeys(Application.dataPath+"/AppStore/slots.apk");
		 //Wait for review button to get enabled
		 WaitForXpathVisibleAndEnabled("(//button[div[contains(text(),'Publish now')]])[2]", driver,600);
		 // A DOM click skips Selenium's own visibility and overlap checks.
		 jsExecutor.ExecuteScript(JSToClickByXPath("(//button/div[contains(text(),'Publish now')])[2]"));
	}

	/// <summary>
	/// Starts a new app from 'Add new', types humanReadableName into the first input matching
	/// //div/div/input, opens the APK step, and returns once a div mentioning 'Upload' exists.
	/// </summary>
	public static void CreateApplication(IWebDriver driver, string humanReadableName){
		driver.Navigate().GoToUrl(baseUrl);
		WebDriverWait wait = new WebDriverWait(driver, System.TimeSpan.FromSeconds(10));
		wait.Until(d=>d.FindElement( By.XPath("(//button/div[contains(text(),'Add new')])")));
		driver.FindElement(By.XPath("(//button/div[contains(text(),'Add new')])")).Click();
		wait = new WebDriverWait(driver, System.TimeSpan.FromSeconds(10));
		wait.Until(d=>d.FindElement( By.XPath("(//button/div[contains(text(),'Add new')])")));
		// The condition never holds, so this wait always times out after 2 seconds and the caught
		// exception turns it into a fixed pause.
		try{WebDriverWait delay = new WebDriverWait(driver, System.TimeSpan.FromSeconds(2));
		delay.Until(d=>false);}
		catch{Debug.Log("time's up");}
		// Clearing first replaces any existing text rather than appending to it.
		driver.FindElement( By.XPath("//div/div/input")).Clear();
		driver.FindElement( By.XPath("//div/div/input")).SendKeys(humanReadableName);
		driver.FindElement( By.XPath("(//button/div[contains(text(),'Upload APK')])")).Click();
		wait = new WebDriverWait(driver, System.TimeSpan.FromSeconds(10));
		wait.Until(d=>d.FindElement( By.XPath("(//div[contains(text(),'Upload')])")));
		Debug.Log("Create application now");
	}
	//Go to the upload page and publish a new build
	public static void UploadAPK(IWebDriver driver, string app, bool alreadyOnPage = false){
		// Both branches then wait for 'Upload your first', so this method works only for an app
		// that has no APK yet.
		if(!alreadyOnPage){
		driver.Navigate().GoToUrl(baseUrl+apkPage+appPrefix+app);
		WebDriverWait wait = new WebDriverWait(driver, System.TimeSpan.FromSeconds(10));
		wait.Until(d=>d.FindElement( By.XPath("(//button/div[contains(text(),'Upload your first')])")));}
		WebDriverWait wait1 = new WebDriverWait(driver, System.TimeSpan.FromSeconds(10));
		wait1.Until(d=>d.FindElement( By.XPath("(//button/div[contains(text(),'Upload your first')])")));
		try{WebDriverWait delay = new WebDriverWait(driver, System.TimeSpan.FromSeconds(4));
		delay.Until(d=>false);}
		catch{Debug.Log("time's up");}
		driver.FindElement( By.XPath("(//button/div[contains(text(),'Upload your first')])")).Click();//click to unhide the  link element to upload the apk file
		WebDriverWait wait2 = new WebDriverWait(driver, System.TimeSpan.FromSeconds(10));
		wait2.Until(d=>d.FindElement( By.XPath("(//input[@type='file'])[1]")));
		//wait for the inputs to get unhidden, then unhide them with js
		 Debug.Log("unhiding inputs");
		 // This reveals the first file input in the same way as NavigateToExistingApp, but a fixed
		 // 4-second pause follows it instead of a visibility check.
		 string script = "var iterator = document.evaluate(\"//input[@type='file']\", document, null, XPathResult.ORDERED_NODE_ITERATOR_TYPE, null );"
		 +"var thisNode = iterator.iterateNext();"
		 +"thisNode.style.visibility = 'visible'; thisNode.style.display = 'block'; thisNode.style.height = \"200px\"; thisNode.style.width = \"10px\"; thisNode.style.opacity = 1; thisNode.style.border = '1px solid red';"
		 ;//show the file inputs
		 Debug.Log(script);
		 var jsExecutor = driver as IJavaScriptExecutor;
		 jsExecutor.ExecuteScript(script);
		 try{WebDriverWait delay = new WebDriverWait(driver, System.TimeSpan.FromSeconds(4));
		delay.Until(d=>false);}
		catch{Debug.Log("time's up");}
		 Debug.Log("here");
		 driver.FindElement( By.XPath("(//input[@type='file'])[1]")).SendKeys(Application.dataPath+"/AppStore/slots.apk");

		 //Wait for the upload to finish
		 wait2 = new WebDriverWait(driver, System.TimeSpan.FromSeconds(600));
		 // Waits up to 600 seconds for the 'Current APK' heading; a timeout throws out of Publish
		 // before the pricing step runs.
		 wait2.Until(d=>d.FindElement( By.XPath("(//h4[contains(text(),'Current APK')])")));
	}


	//populate the store listing page
	public static void PopulateStoreListing(IWebDriver driver, string app, string humanReadableName, string description){
		// The 'Not submitting' label is used as the sign that the listing form has loaded.
		driver.Navigate().GoToUrl(baseUrl+marketPage+appPrefix+app);
		WebDriverWait wait = new WebDriverWait(driver, System.TimeSpan.FromSeconds(10));
		wait.Until(d=>d.FindElement( By.XPath("(//label[contains(text(),'Not submitting')])")));
		//fill in name desc, genre, category, content rating
		 driver.FindElement( By.CssSelector("input.gwt-TextBox")).Clear();
		 driver.FindElement( By.CssSelector("input.gwt-TextBox")).SendKeys(humanReadableName);
		 driver.FindElement( By.CssSelector("textarea.gwt-TextArea")).Clear();
		 driver.FindElement( By.CssSelector("textarea.gwt-TextArea")).SendKeys(description);
		 driver.FindElement(By.CssSelector("select.gwt-ListBox")).SendKeys("Games");
		 // These two selects are found by their position in the layout, so a change in the page
		 // structure changes which controls get the values.
		 driver.FindElement( By.XPath("//div[2]/div/select")).SendKeys("Cards");//cards and casino for normally drunk, puzzle and brain for sudoku
		 driver.FindElement( By.XPath("//div[2]/div/div/select")).SendKeys("Medium");
		 IWebElement contCheckBox = driver.FindElement( By.XPath("(//input[@type=\"checkbox\"])"));//accept the content rating
		 contCheckBox.Click();
		 // Reveals the first three file inputs by advancing a new iterator one, two and three
		 // steps, then hides the first container of the 'English' button. JavaScript allows the
		 // repeated var names; if there are fewer than three inputs, iterateNext returns null and
		 // the script throws.
		 string script = "var iterator = document.evaluate(\"//input[@type='file']\", document, null, XPathResult.ORDERED_NODE_ITERATOR_TYPE, null );"
		 +"var thisNode = iterator.iterateNext();thisNode.style.visibility = 'visible'; thisNode.style.display = 'block'; thisNode.style.height = \"200px\"; thisNode.style.width = \"10px\"; thisNode.style.opacity = 1; thisNode.style.border = '1px solid red';"
		 +"var iterator = document.evaluate(\"//input[@type='file']\", document, null, XPathResult.ORDERED_NODE_ITERATOR_TYPE, null );"
		 +"var thisNode = iterator.iterateNext(); thisNode = iterator.iterateNext();thisNode.style.visibility = 'visible'; thisNode.style.display = 'block';"
		 +"thisNode.style.height = \"200px\"; thisNode.style.width = \"200px\"; thisNode.style.opacity = 1; thisNode.style.border = '1px solid red';"
		 +"var iterator = document.evaluate(\"//input[@type='file']\", document, null, XPathResult.ORDERED_NODE_ITERATOR_TYPE, null );"
		 +"var thisNode = iterator.iterateNext(); thisNode = iterator.iterateNext(); thisNode = iterator.iterateNext();thisNode.style.visibility = 'visible'; thisNode.style.display = 'block';"
		 +"thisNode.style.height = \"200px\"; thisNode.style.width = \"200px\"; thisNode.style.opacity = 1; thisNode.style.border = '1px solid red';"
		 +JSToDisableByXPath("//div/div[div/div[div[button[div[contains(text(),'English')]]]]]")
		 ;//set the uploaders to visible
		 Debug.Log(script);
		 var jsExecutor = driver as IJavaScriptExecutor;
		 jsExecutor.ExecuteScript(script);
		 try{WebDriverWait delay = new WebDriverWait(driver, System.TimeSpan.FromSeconds(4));
		delay.Until(d=>false);}
		catch{Debug.Log("time's up");}
		 Debug.Log("here");
		 // XPath indexes start at 1, so the third file input gets the icon and the first and
		 // second get the screenshots.
		 driver.FindElement( By.XPath("(//input[@type='file'])[3]")).SendKeys(Application.dataPath+"/AppStore/icon.png");
		 driver.FindElement( By.XPath("(//input[@type='file'])[1]")).SendKeys(Application.dataPath+"/AppStore/shot1.png");
		 driver.FindElement( By.XPath("(//input[@type='file'])[2]")).SendKeys(Application.dataPath+"/AppStore/shot2.png");
		// Sets the first h3 on the page visible and display block.
		script = JSToEnableByXPath("//h3");//re-enable the page's functionality, tricked it into uploading
		jsExecutor.ExecuteScript(script);
		//wait for the uploads to process
		try{
		// Each wait polls one img (the third, fifth or ninth) until its src attribute is not
		// empty; a 20-second timeout is only logged, so Save is clicked either way.
		wait = new WebDriverWait(driver, System.TimeSpan.FromSeconds(20));
		wait.Until(d=>{Debug.Log(driver.FindElement( By.XPath("(//img)[3]")).GetAttribute("src"));return(driver.FindElement( By.XPath("(//img)[3]")).GetAttribute("src")!=string.Empty);});}
		catch{Debug.Log("wait failed");}
		try{
		wait = new WebDriverWait(driver, System.TimeSpan.FromSeconds(20));
		wait.Until(d=>{Debug.Log(driver.FindElement( By.XPath("(//img)[5]")).GetAttribute("src"));return(driver.FindElement( By.XPath("(//img)[5]")).GetAttribute("src")!=string.Empty);});}
		catch{Debug.Log("wait failed");}
		try{
		wait = new WebDriverWait(driver, System.TimeSpan.FromSeconds(20));
		wait.Until(d=>{Debug.Log(driver.FindElement( By.XPath("(//img)[9]")).GetAttribute("src"));return(driver.FindElement( By.XPath("(//img)[9]")).GetAttribute("src")!=string.Empty);});}
		catch{Debug.Log("wait failed");}
		try{WebDriverWait delay = new WebDriverWait(driver, System.TimeSpan.FromSeconds(3));
		delay.Until(d=>false);}
		catch{Debug.Log("time's up");}
		//press save
		 driver.FindElement( By.XPath("//button/div[contains(text(),'Save')]")).Click();
		// Waits up to 30 seconds for a span containing 'Your application', which is taken as
		// confirmation of the save.
		wait = new WebDriverWait(driver, System.TimeSpan.FromSeconds(30));
		wait.Until(d=>d.FindElement( By.XPath("//span[contains(text(),'Your application')]")));
		Debug.Log("Store listing done");
	}
	/// <summary>
	/// Selects all countries, clicks the Korea label, clicks the inputs at absolute positions 144
	/// and 145 and saves; those positions shift whenever the count of inputs before them changes.
	/// </summary>
	public static void PricingAndDistribution(IWebDriver driver, string app){
		driver.Navigate().GoToUrl(baseUrl+pricingPage+appPrefix+app);
		WebDriverWait wait = new WebDriverWait(driver, System.TimeSpan.FromSeconds(10));
		wait.Until(d=>d.FindElement( By.XPath("(//label[contains(text(),'Select all countries')])")));
		driver.FindElement( By.XPath("//label[contains(text(),'Select all countries')]")).Click();
		// Clicking a label toggles its control, so this changes the Korea entry from the state
		// that 'Select all countries' just set.
		driver.FindElement( By.XPath("//label[contains(text(),'Korea')]")).Click();
		driver.FindElement( By.XPath("(//input)[144]")).Click();//make free
		driver.FindElement( By.XPath("(//input)[145]")).Click();//tablets ans mobile
		 driver.FindElement( By.XPath("//button/div[contains(text(),'Save')]")).Click();
		wait = new WebDriverWait(driver, System.TimeSpan.FromSeconds(45));
		wait.Until(d=>d.FindElement( By.XPath("//span[contains(text(),'Your application')]")));
		Debug.Log("pricing done");
	}

	/// <summary>
	/// Waits for 'Ready to publish', scrolls to the top and pauses 1 second before clicking it and
	/// the confirmation; only the final wait is caught, so a missing button throws.
	/// </summary>
	public static void GoLive(IWebDriver driver,string app){
		
		WebDriverWait wait = new WebDriverWait(driver, System.TimeSpan.FromSeconds(20));
		wait.Until(d=>d.FindElement( By.XPath("//button/div[contains(text(),'Ready to publish')]")));
		var jsExecutor = driver as IJavaScriptExecutor;
		jsExecutor.ExecuteScript("window.scrollTo(0,0);");
		try{WebDriverWait delay = new WebDriverWait(driver, System.TimeSpan.FromSeconds(1));
		delay.Until(d=>false);}
		catch{Debug.Log("time's up");}
		driver.FindElement( By.XPath("//button/div[contains(text(),'Ready to publish')]")).Click();//get live
		// Looked up right after the previous click with no wait, so the confirmation must already
		// be present.
		driver.FindElement( By.XPath("//span[contains(text(),'Publish this app')]")).Click();//confirm
		try{wait = new WebDriverWait(driver, System.TimeSpan.FromSeconds(20));
		wait.Until(d=>d.FindElement( By.XPath("//span[contains(text(),'Your application has been')]")));}
		catch{Debug.Log("publish failed");}
		 
		
		Debug.Log("done publishing");
	}
	//helper functions for dom maipulaton with Javascript

	public static string JSToDisableByXPath(string xpath){
		// The xpath goes unescaped inside a double-quoted JS string, so it must not contain double
		// quotes; only the first match is hidden.
		return "var iterator = document.evaluate(\""+xpath+"\", document, null, XPathResult.ORDERED_NODE_ITERATOR_TYPE, null );var thisNode = iterator.iterateNext(); thisNode.style.visibility = 'hidden'; thisNode.style.display = 'none';";
	}
	public static string JSToEnableByXPath(string xpath){
		// Display becomes block whatever value it had before it was hidden.
		return "var iterator = document.evaluate(\""+xpath+"\", document, null, XPathResult.ORDERED_NODE_ITERATOR_TYPE, null );var thisNode = iterator.iterateNext(); thisNode.style.visibility = 'visible'; thisNode.style.display = 'block';";
	}
	public static string JSToResizeByXPath(string xpath, int width, int height){
		// Uses the first match; with no match, node is null and the script throws. For example,
		// width 200 and height 50 set '200px' and '50px'.
		return "var node= document.evaluate(\""+xpath+"\", document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null ).singleNodeValue; node.style.width = '"+width+"px';  node.style.height = '"+height+"px';";
	}
	public static string JSToClickByXPath(string xpath){
		// The DOM click() fires on the first match even when it is hidden or covered.
		return "var node= document.evaluate(\""+xpath+"\", document, null, XPathResult.FIRST_ORDERED_NODE_TYPE, null ).singleNodeValue; node.click();";
	}
	/// <summary>
	/// WebDriverWait ignores NotFoundException by default, so the lookup retries until time seconds
	/// pass and then throws WebDriverTimeoutException.
	/// </summary>
	public static void WaitForXpathExists(string xpath, IWebDriver driver, int time){
		WebDriverWait wait = new WebDriverWait(driver, System.TimeSpan.FromSeconds(time));
		wait.Until(d=>driver.FindElement( By.XPath(xpath)));
	}
	/// <summary>
	/// A missing element throws inside the condition and is retried; a hidden or disabled one
	/// returns false and is polled again.
	/// </summary>
	public static void WaitForXpathVisibleAndEnabled(string xpath, IWebDriver driver, int time){
		WebDriverWait wait = new WebDriverWait(driver, System.TimeSpan.FromSeconds(time));
		wait.Until(d=>IsVisibleAndEnabledByXPath(xpath, driver));
	}
	public static bool IsVisibleAndEnabledByXPath(string xpath, IWebDriver driver){
		IWebElement element = driver.FindElement(By.XPath(xpath));
		return element.Displayed && element.Enabled;
	}
}
