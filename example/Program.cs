// Stands in for the Unity editor: it does the host's part and calls GooglePlay's jobs against the console it is given.
using System;
using System.IO;
using OpenQA.Selenium;
using OpenQA.Selenium.Chrome;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args){
		// With no console argument both addresses are bare paths, and with no job the switch key
		// is " -2", which falls to the usage text.
		string console = args.Length > 0 ? args[0] : "";
		GooglePlay.loginPage = console+"ServiceLogin";
		GooglePlay.baseUrl = console+"apps/publish/v2/?pli=1";
		// Resolved against the working directory, so the example has to be started from the folder
		// that holds src/.
		Application.dataPath = Path.GetFullPath("src/normally_drunk");
		// The key joins the job with the count of arguments after it, so "publish 4" matches only
		// with exactly four; a missing or extra argument prints the usage instead of indexing past
		// args.
		switch((args.Length > 1 ? args[1] : "")+" "+(args.Length-2)){
			case "publish 4":
				GooglePlay.Publish(args[2], args[3], args[4], args[5]);
				break;
			case "update 4":
				GooglePlay.Update(args[2], args[3], args[4], args[5]);
				break;
			case "create 1":
			case "upload 1":
				ChromeOptions defaultOptions = new ChromeOptions();
				defaultOptions.AddArgument("--start-maximized");
				IWebDriver driver = new ChromeDriver(defaultOptions);
				GooglePlay.Login(driver);
				// Create and upload share one maximized, signed-in browser, and only the job that
				// was asked for runs in it before the browser is closed.
				if(args[1] == "create"){
					GooglePlay.CreateApplication(driver, args[2]);
				}
				else{
					GooglePlay.UploadAPK(driver, args[2]);
				}
				driver.Quit();
				break;
			default:
				Console.WriteLine("usage: example CONSOLE publish|update APP TITLE DESCRIPTION THEME\n"
					+"       example CONSOLE create TITLE\n       example CONSOLE upload APP\n"
					+"CONSOLE: the console's address, such as http://127.0.0.1:8080/");
				break;
		}
	}
}
