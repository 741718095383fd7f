/*
 * Opens a social page from three buttons, choosing an app link or a web link for each. On the
 * first Start it registers for package-installed replies from the native bridge and asks about
 * three Android packages; replies arrive later through checkPackageInstalled and set static flags
 * shared by all instances. Start also fills the per-account link fields. Each click handler reads
 * its flag at click time, so a click before the reply arrives uses the web link.
 */
using Parse;
using UnityEngine;
using UnityEngine.UI;
using AlleTro;

public class SocialButtonsManager:MonoBehaviour {
	public GameObject facebookButton;
	public GameObject twitterButton;
	public GameObject googlePlusButton;

	/// <summary>
	/// Android package names; checkPackageInstalled matches replies against them
	/// exactly.
	/// </summary>
	string facebookPackageName="com.facebook.katana";
	string twitterPackageName="com.twitter.android";
	string googlePlusPackageName="com.google.android.apps.plus";
	
	/// <summary>
	/// Static, so the answers from the single check carry over to later instances; each stays false
	/// until its reply arrives.
	/// </summary>
	static bool facebookInstalled=false;
	static bool twitterInstalled=false;
	static bool googlePlusInstalled=false;
	
	string facebookURI;
	string facebookWeb;
	string twitterURI;
	string twitterWeb;
	string googlePlusURI;
	string googlePlusWeb;
	
	/// <summary>
	/// Guards the subscription and the three queries so they run once for all instances.
	/// </summary>
	static bool SocialChecked=false;
	
	void Start() {
		
		if (!SocialChecked) {
			// The listener and handler are set up before the queries, so the replies to them have
			// a handler.
			AlleTro.Bridge.addEventListener("PACKAGE_INSTALLED");
			Bridge.OnPackageInstalled += checkPackageInstalled;
			Bridge.CheckIsPackageInstalled(facebookPackageName);
			Bridge.CheckIsPackageInstalled(twitterPackageName);
			Bridge.CheckIsPackageInstalled(googlePlusPackageName);
			
			SocialChecked=true;
		}
		
		if(AppEventHandler.account==AppEventHandler.Account.SYLATRO){
			facebookURI="";
			facebookWeb="";
			twitterURI="";
			twitterWeb="";
			googlePlusURI="";
			googlePlusWeb="";
		}else if(AppEventHandler.account==AppEventHandler.Account.DORDEBEX){
			facebookURI="";
			facebookWeb="";
			twitterURI="";
			twitterWeb="";
			googlePlusURI="";
			googlePlusWeb="";
		}else if(AppEventHandler.account==AppEventHandler.Account.DESIGN){
			facebookURI="";
			facebookWeb="";
			twitterURI="";
			twitterWeb="";
			googlePlusURI="";
			googlePlusWeb="";
		}else if(AppEventHandler.account==AppEventHandler.Account.ORIENT){
			facebookURI="";
			facebookWeb="";
			twitterURI="";
			twitterWeb="";
			googlePlusURI="";
			googlePlusWeb="";
		}
	}
	
	/// <summary>
	/// A reply for any package name other than the three leaves every flag unchanged.
	/// </summary>
	void checkPackageInstalled(string packageName, bool result){
			if(packageName==facebookPackageName){
				facebookInstalled=result;
			}else if(packageName==twitterPackageName){
				twitterInstalled=result;
			}else if(packageName==googlePlusPackageName){
				googlePlusInstalled=result;
			}
	}
	
	void OnDestroy() {
		// Removes the handler and listener that Start set up.
		Bridge.OnPackageInstalled-= checkPackageInstalled;
		AlleTro.Bridge.removeEventListener("PACKAGE_INSTALLED");
	}
	
	public void OnClickFacebookButton(){
		if(facebookInstalled){
			AlleTro.Bridge.openUrl(facebookURI);
		}else{
			AlleTro.Bridge.openUrl(facebookWeb);
		}
	}
	
	public void OnClickTwitterButton(){
		if(twitterInstalled){
			AlleTro.Bridge.openUrl(twitterURI);
		}else{
			AlleTro.Bridge.openUrl(twitterWeb);
		}
	}
	
	public void OnClickGoogleButton(){
		if(googlePlusInstalled){
			AlleTro.Bridge.openUrl(googlePlusURI);
		}else{
			AlleTro.Bridge.openUrl(googlePlusWeb);
		}
	}
	
}
