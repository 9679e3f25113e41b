// Stand-in for Google sign-in and the Google Play Developer Console, which can't be had here.
// It serves, on 127.0.0.1, plain pages holding the elements that googleplay.cs looks up, and records what the browser
// sends: the account, the text typed, the options chosen, the boxes clicked and the bytes uploaded.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

public class PlayConsole
{
	public readonly ConcurrentQueue<string> Records = new ConcurrentQueue<string>();
	public readonly string LoginPage, ConsolePage;
	readonly HttpListener listener = new HttpListener();
	/// <summary>
	/// Apps live only in this dictionary, so everything created is gone when the process ends,
	/// unlike the real console, which keeps an account's apps.
	/// </summary>
	readonly Dictionary<string, string> apks = new Dictionary<string, string>();//created package -> current APK, null until the first

	//the console is one page; it draws the place named by the fragment and redraws it on hashchange
	const string Shell = @"<!DOCTYPE html><title>Play Developer Console</title><div id=c></div><script>
var hash=()=>encodeURIComponent(location.hash.slice(1));
function draw(){fetch('/place?h='+hash()).then(r=>r.text()).then(t=>c.innerHTML=t)}
onhashchange=draw;draw();
function post(a,b){return fetch('/'+a+(a.includes('?')?'&':'?')+'h='+hash(),{method:'POST',body:b}).then(r=>r.ok?r.text():Promise.reject())}
function upload(i){var f=i.files[0];return post('upload?s='+i.name+'&n='+encodeURIComponent(f.name),f).then(()=>f)}
function show(i,p){upload(i).then(f=>p.src=URL.createObjectURL(f))}
function save(){post('save',new URLSearchParams(new FormData(f))).then(()=>m.innerHTML='<span>Your application changes were saved.</span>')}
function publish(){post('publish').then(()=>m.innerHTML='<span>Your application has been published.</span>',()=>m.textContent='This app can\'t be published: upload an APK first.')}
</script>";
	const string AppHeader = "<div><button onclick=pub.hidden=0><div>Ready to publish</div></button> <span id=pub hidden onclick=publish()>Publish this app</span><p id=m></p></div>";
	//the dialog goes when its title is sent, and the new app's page follows once the console has made the app
	const string Create = "<button onclick=d.hidden=0><div>Add new application</div></button><div id=d hidden><div>Title <input id=t value=Untitled></div>"
		+"<button onclick=\"post('create',t.value).then(p=>location.hash='ApkPlace:p='+p);d.remove()\"><div>Upload APK</div></button></div>";
	//the button reveals the upload box; once the APK is stored the page shows it and enables the publish buttons
	const string ApkUpload = "<button onclick=u.hidden=0><div>Upload {0} APK</div></button><div id=u hidden>Browse files <input type=file name=apk hidden "
		+"onchange=\"upload(this).then(f=>{{c.insertAdjacentHTML('beforeend','<h4>Current APK: '+f.name+'</h4>');for(b of document.querySelectorAll('button'))b.disabled=false}})\"></div>";
	const string Publish = "<button disabled onclick=\"post('live?t='+value)\" value=Beta><div>Publish now to Beta</div></button>"
		+"<button disabled onclick=\"post('live?t='+value)\" value=Production><div>Publish now to Production</div></button>";
	//(//input)[144] is Free and [145] the device box; the previews land on (//img)[3], [5] and [9], their src empty until shown
	static readonly string Pricing = "<form id=f><label><input type=checkbox onchange=\"for(b of f.countries)b.checked=checked\">Select all countries</label> "
		+string.Concat(Enumerable.Range(1, 141).Select(i => i == 70 ? "Korea" : "Country " + i).Select(n => "<label><input type=checkbox name=countries value='"+n+"'>"+n+"</label> "))
		+"<p><label><input type=radio name=price value=Paid checked>Paid</label><label><input type=radio name=price value=Free>Free</label>"
		+"<label><input type=checkbox name='tablets and mobile'>Tablets and mobile</label></form><button onclick=save()><div>Save</div></button>";
	const string Listing = "<form id=f><h3>Store listing</h3><div>Title <input class=gwt-TextBox name=title></div><div>Description <textarea class=gwt-TextArea name=description></textarea></div>"
		+"<div>Application type <select class=gwt-ListBox name=type><option>Applications<option>Games</select></div>"
		+"<div><div>Category</div><div><div><select name=category><option>Arcade & Action<option>Brain & Puzzle<option>Cards & Casino<option>Casual</select></div></div></div>"
		+"<div><div>Content rating</div><div><div><div><select name=rating><option>Everyone<option>Low maturity<option>Medium maturity<option>High maturity</select></div></div></div></div>"
		+"<label><input type=checkbox name='content rating accepted'>I accept the content rating guidelines</label> <label>Privacy policy: Not submitting a URL at this time</label></form>"
		+"<div><div><div><div><button><div>English</div></button></div></div></div></div>"
		+"<p>Screenshots <input type=file name=screenshot hidden onchange=show(this,s1)><input type=file name=screenshot hidden onchange=show(this,s2)>"
		+" Icon <input type=file name=icon hidden onchange=show(this,i1)><p><img><img><img id=s1 src=''><img><img id=s2 src=''><img><img><img><img id=i1 src=''>"
		+"<button onclick=save()><div>Save</div></button>";

	public PlayConsole(int port){
		string root = "http://127.0.0.1:"+port+"/";
		LoginPage = root+"ServiceLogin";
		ConsolePage = root+"apps/publish/v2/?pli=1";
		listener.Prefixes.Add(root);
		listener.Start();
		new Thread(() => {while(true){Serve(listener.GetContext());}}){IsBackground = true}.Start();
	}

	public static void Main(string[] args){
		PlayConsole console = new PlayConsole(int.Parse(args[0]));
		Console.WriteLine("sign-in: "+console.LoginPage+"\nconsole: "+console.ConsolePage);
		Thread.Sleep(Timeout.Infinite);
	}

	void Record(string line){
		Records.Enqueue(line);
		Console.WriteLine(line);
	}

	void Serve(HttpListenerContext context){
		HttpListenerRequest request = context.Request;
		string body = "", answer = "";
		var query = request.QueryString;
		var hash = (query["h"] ?? "").Split(":p=");
		string place = hash[0], app = hash.Length > 1 ? hash[1] : null;
		int status = 200;
		byte[] bytes = new byte[0];
		if(request.HasEntityBody){
			MemoryStream stream = new MemoryStream();
			request.InputStream.CopyTo(stream);
			bytes = stream.ToArray();
			body = Encoding.UTF8.GetString(bytes);
		}
		string account = request.Cookies["account"]?.Value;
		if(request.Url.AbsolutePath == "/ServiceLogin"){
			if(request.HttpMethod == "POST"){
				// Only Email is read and the Passwd field is ignored: any address signs in with
				// any password, unlike Google sign-in, which checks it.
				account = HttpUtility.ParseQueryString(body)["Email"];
				context.Response.AppendCookie(new Cookie("account", account, "/"));
				Record("sign-in: "+account);
				answer = "Signed in as "+account;
			}
			else{
				answer = "<form method=post>Email <input id=Email name=Email> Password <input id=Passwd name=Passwd type=password></form>";
			}
		}
		else if(account == null){
			status = 403;
			answer = "Sign in first";
		}
		else switch(request.Url.AbsolutePath){
			case "/place":
				if(app == null){
					answer = Create;
				}
				else if(!apks.ContainsKey(app)){
					answer = "<p>There is no application "+app+" on this account.</p>";
				}
				else{
					answer = AppHeader+(place == "PricingPlace" ? Pricing : place == "MarketListingPlace" ? Listing : apks[app] != null
						? "<h4>Current APK: "+apks[app]+"</h4>"+string.Format(ApkUpload, "new")+Publish : string.Format(ApkUpload, "your first"));
				}
				break;
			case "/create":
				// The package name is built from the title's letters and digits, lower-cased, so
				// "Normally Drunk" gives com.ValleRel.normallydrunk. In the real console the
				// package name comes from the uploaded APK, not from the title.
				answer = "com.ValleRel."+new string(body.Where(char.IsLetterOrDigit).ToArray()).ToLower();
				// Creating a title that gives an existing name resets that app's APK to null,
				// where the real console would keep two separate apps.
				apks[answer] = null;
				Record("create "+answer+": title="+body);
				break;
			case "/upload":
				if(query["s"] == "apk"){
					apks[app] = query["n"];
				}
				Record("upload "+app+": "+query["s"]+" "+query["n"]+" "+bytes.Length+" bytes");
				break;
			case "/save":
				var form = HttpUtility.ParseQueryString(body);
				Record((place == "PricingPlace" ? "pricing " : "listing ")+app+": "+string.Join(", ", form.AllKeys.Select(k => k == "countries"
					? form.GetValues(k).Length+" countries"+(form.GetValues(k).Contains("Korea") ? "" : " (not Korea)") : k+"="+form[k])));
				break;
			case "/live":
				Record("live "+app+": "+apks[app]+" on "+query["t"]);
				break;
			case "/publish":
				status = apks[app] != null ? 200 : 409;
				Record("publish "+app+": "+(status == 200 ? "published" : "refused, no APK"));
				break;
			default:
				answer = Shell;
				break;
		}
		context.Response.StatusCode = status;
		context.Response.ContentType = "text/html; charset=utf-8";
		byte[] output = Encoding.UTF8.GetBytes(answer);
		context.Response.OutputStream.Write(output, 0, output.Length);
		context.Response.Close();
	}
}
