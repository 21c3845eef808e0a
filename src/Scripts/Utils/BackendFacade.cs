/*
 * A singleton that persists across scenes, runs the startup sign-in and sends the player to the
 * menu scene. The first instance picks the language and initializes Facebook through LoginManager,
 * then Init loads or creates an install id and either skips sign-in when offline or calls
 * AutoLogin. AutoLogin signs in to PlayFab with Facebook or anonymously. Success, the eleventh
 * consecutive failure, no network and a 20-second timeout all end in AutoLoginOk, which loads
 * NovoMenu. Later instances hand their info text to the first one, start a new sign-in and destroy
 * themselves.
 */
using Lean.Localization;
using PlayFab;
using PlayFab.ClientModels;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Prototype
{
public class BackendFacade : MonoBehaviour
{
	public const string		PlayFabTitleId			= "YOUR_PLAYFAB_TITLE_ID";	// from online web interface
	public const string		PlayFabCatalogVersion	= "Main Catalog";	// from online web interface
	public const string		PlayFabStoreName		= "Promotions";		// from online web interface
	
	/// <summary>
	/// Shared by all instances; it stays empty until Init reads it from the PlayerPrefs key
	/// _install_id_ or SetInstallId stores one.
	/// </summary>
	private static string	installId				= string.Empty;
	/// <summary>
	/// Counts consecutive sign-in failures; AutoLoginOk sets it back to 0.
	/// </summary>
	private static int		loginErrorCount;
	private static BackendFacade instance;

	public LoginManager		loginManager;									// assigned from the inspector
	public InventoryManager	inventoryManager;								// assigned from the inspector
	public bool				debugMode;										// true => log messages to console, false => silent execution
	public bool				autoLogin;										// assigned from the inspector
	public Text				deviceIdText;									// used to display DeviceId in Game scene
	public Text				localFavName;
	public Text				playFabIdText;									// used to display PlayFabId in Game scene
	public Text				playfabFavName;
	public Text				facebookName;									// used to display FacebookName in Game scene
	public Text				infoText;										// used to display messages for the player

	public Text				lockerText;
	public GameObject		screenLocker;
	
	/// <summary>
	/// A static counter raised by incrementFPS and reset to 0 when the first instance wakes.
	/// </summary>
	public static int		showFPS;

	public void incrementFPS()
	{
		showFPS++;
		Debug.Log(showFPS);
	}

	/// <summary>
	/// Kept so that AutoLoginOk can stop the timeout once sign-in ends.
	/// </summary>
	private Coroutine timeoutCounter;
	private bool timedOut;											// the timeout opened the menu: the sign-in's own end must not open it again

	private void Awake()
	{
		// This is started before the singleton check, so a duplicate starts a timeout too; it ends
		// when that duplicate is destroyed below.
		timeoutCounter = StartCoroutine(TimeOutCounter());
		if (instance == null)
		{
			showFPS = 0;

			// Any system language other than Portuguese falls back to English.
			if(Application.systemLanguage.ToString() == "Portuguese")
			{
				Debug.Log("language set to Portuguese");
				LeanLocalization.CurrentLanguage = "Portuguese";
			}
			else
			{
				Debug.Log("language set to English");
				LeanLocalization.CurrentLanguage = "English";
			}

			if(LeanLocalization.CurrentLanguage == "Portuguese")
			{	ShowInfo("Iniciando..."); }
			else
			{	ShowInfo("Initializing..."); }

			Log("BackendFacade.Awake", "Criando instância.");
			instance			= this;										// store singleton
			DontDestroyOnLoad(gameObject);									// make persistent across scenes
			loginManager.FacebookInit(Init);					// initialize FB first, and wait for callbacks to init the plugin
		}
		else
		{
			// The persistent instance takes the new scene's info text so that later messages
			// appear there.
			instance.infoText = infoText;

			if(LeanLocalization.CurrentLanguage == "Portuguese")
			{	instance.ShowInfo("Reconectando ao servidor"); }
			else
			{	instance.ShowInfo("Reconnecting to the server"); }
			
			PlayerManager.inGame = false;

			// Signs in again on the persistent instance; its success goes through AutoLoginOk
			// again.
			instance.AutoLogin();

			Log("BackendFacade.Awake", "Ignorando nova instância. Já existe uma instância principal.");
			Destroy(gameObject);											// remove any duplicated instances
		}
	}

	System.Collections.IEnumerator TimeOutCounter()
	{
		float timer = 0;
		// Loops until the accumulated Time.deltaTime reaches 20, checking after each fixed step.
		while (timer < 20)
		{
			timer += Time.deltaTime;
			yield return new WaitForFixedUpdate();
		}

		if(LeanLocalization.CurrentLanguage == "Portuguese")
		{ ShowInfo("Sem resposta do servidor, verifique sua conexão"); }
		else
		{ ShowInfo("No answer from the servers, check your internet connection"); }

		// Opens the menu while timedOut is still false, then sets the flag so that the sign-in's
		// own later call to AutoLoginOk returns without loading the scene again.
		AutoLoginOk();
		timedOut = true;
    }

	public static BackendFacade Instance { get { return instance; } }		// singleton instance
	public string InstallId { get {	return installId; } }					// unique id for device

	// this will get a random data/id, change it if playing on the same device using two client applications
	protected void Init()
	{
		Log(string.Empty, "______________________________________________");
		Log("BackendFacade.Init", "Inicializando instância.");

		// try to find previous install_id
		installId = PlayerPrefs.GetString("_install_id_", string.Empty);
		// An empty value means no id was saved yet, so a new GUID is generated and persisted.
		if (installId == string.Empty)
		{
			GenerateInstallId();
			Log("BackendFacade.Awake", "Novo InstallId gerado: " + installId);
		}
		else
		{
			Log("BackendFacade.Awake", "Usando InstallId existente: " + installId);
		}

		UpdateLoginGUI();													// show actual data

		// With no network, sign-in is skipped and the menu opens directly.
		if(Application.internetReachability == NetworkReachability.NotReachable)
		{
			AutoLoginOk();
		}
		else
		{
			if(LeanLocalization.CurrentLanguage == "Portuguese")
			{	ShowInfo("Conectando..."); }
			else
			{	ShowInfo("Connecting..."); }

			AutoLogin();
		}
	}

	public void AutoLogin()
	{
		Log("BackendFacade.AutoLogin", "Inicializando autologin.");

		// A Facebook session leads to a Facebook-backed PlayFab login; otherwise the player signs
		// in anonymously with the install id.
		if (loginManager.isFacebookLoggedIn())
		{
			Log("BackendFacade.AutoLogin", "Facebook está conectado, logando com playfab");
			// log using Playfab+FB and leaves the application running
			loginManager.PlayFabLoginFacebook(
				(string playerName) => { Log("BackendFacade.AutoLogin", "Playfab logou com facebbok");
					if(LeanLocalization.CurrentLanguage == "Portuguese")
					{	ShowInfo("Bem vindo " + playerName); }
					else
					{	ShowInfo("Welcome " + playerName); }

					AutoLoginOk(); 
				},
				(string error) => { Log("BackendFacade.AutoLogin", "erro no login com playfab: " + error); AutoLoginError(error); }
			);
		}
		else
		{
			Log("BackendFacade.AutoLogin", "facebook desconectado, entrando como usuário anonimo");
			loginManager.PlayFabLoginAnonymous(InstallId, () => {
					Log("BackendFacade.AutoLogin", "logado como usuário anonimo");
					if(LeanLocalization.CurrentLanguage == "Portuguese")
					{	ShowInfo("Conecte com o seu Facebook para receber moedas"); }
					else
					{	ShowInfo("Log into your Facebook account to receive extra coins"); }

					AutoLoginOk();
				},
				(string error) => {
					Log("BackendFacade.AutoLogin", "erro no login anonimo");
					AutoLoginError(error);
				}
			);
		}
	}

	public void AutoLoginOk()
	{
		if(timeoutCounter != null)
			StopCoroutine(timeoutCounter);

		loginErrorCount = 0;

		// The current message is passed to TipGenerator before the scene change replaces this UI.
		if(infoText)
			TipGenerator.previousText = infoText.text;

		// Only the timeout sets this flag, and it has already opened the menu; clearing the flag
		// lets a later sign-in open the menu again.
		if(timedOut)
		{	timedOut = false; return; }

		SceneManager.LoadScene("NovoMenu");
	}

	public void AutoLoginError(string error)
	{
		Debug.LogError (error);

		loginErrorCount++;
		// Retries at once while the count is at most 10; the eleventh consecutive error gives up,
		// shows a message and still opens the menu.
		if(loginErrorCount <= 10)
		{
			AutoLogin();
		}
		else
		{
			if(LeanLocalization.CurrentLanguage == "Portuguese")
			{	ShowInfo("Não foi possível se conectar, tente novamente mais tarde"); }
			else
			{	ShowInfo("Wasn't able to connect, check your connection and try again"); }
			
			AutoLoginOk();
		}
	}

	public void SetInstallId(string newInstallId)
	{
		installId = newInstallId;
		// Saved immediately so the same id is reused on the next launch.
		PlayerPrefs.SetString ("_install_id_", installId);
		PlayerPrefs.Save();

		UpdateLoginGUI();

		if(installId == string.Empty)
			Log("BackendFacade.SetInstallId", "ID de instalação removido");
		else
			Log("BackendFacade.SetInstallId", "ID de instalação alterado para " + installId);
	}

	public void GenerateInstallId()
	{
		// Produces a fresh random GUID string and stores it through SetInstallId.
		SetInstallId(System.Guid.NewGuid().ToString());
	}

	public void LoginPlayFabAnonymous()
	{
		Log("BackendFacade.LoginOnPlayFab", "Fazendo login de " + InstallId);
		// Only the error path below clears this lock; on success it stays up while player data is
		// shown as downloading.
		LockScreen(true, "Fazendo login no Playfab...");

		loginManager.PlayFabLoginAnonymous(
			InstallId,
			() => {
				if(LeanLocalization.CurrentLanguage == "Portuguese")
				{	ShowInfo("Logado com sucesso");}
				else
				{	ShowInfo("Logged in successfully"); }

				UpdateLoginGUI();

				if(LeanLocalization.CurrentLanguage == "Portuguese")
				{	ShowInfo("Baixando dados do jogador..."); }
				else
				{	ShowInfo("Downloading player data..."); }
			},
			(string error) => {
				if(LeanLocalization.CurrentLanguage == "Portuguese")
				{	ShowInfo("ERRO ao logar no servidor");}
				else
				{	ShowInfo("Error logging into the servers"); }

				UpdateLoginGUI();
				LockScreen(false, string.Empty);
			}
		);
	}

	public void LoginPlayFabFacebook()
	{
		if (!Facebook.Unity.FB.IsLoggedIn)
		{
			if(LeanLocalization.CurrentLanguage == "Portuguese")
			{	ShowInfo("Não é possível logar no PlayFab usando Facebook,\nporque não foi conectado ao Facebook ainda."); }
			else
			{	ShowInfo("Couldn't log into playfab with Facebook,\nYou're not connected to Facebook yet."); }
		} else
		{
			if(LeanLocalization.CurrentLanguage == "Portuguese")
			{	LockScreen(true, "Logando no PlayFab usando Facebook...");}
			else
			{	LockScreen(true, "Logging into Playfab using Facebook..."); }

			// With CreateAccount set to false, only an existing PlayFab account already tied to
			// this Facebook user can sign in.
			PlayFabClientAPI.LoginWithFacebook(
				new LoginWithFacebookRequest {
					CreateAccount = false, 		// don't create a new account if the user didn't register earlier
					AccessToken = loginManager.FacebookAccessToken
				}, (LoginResult result) => {
					if(LeanLocalization.CurrentLanguage == "Portuguese")
					{	ShowInfo("Logado no PlayFab com sucesso usando Facebook.");}
					else
					{	ShowInfo("Logged into playfab using Facebook successfully."); }

					UpdateLoginGUI();

					if(LeanLocalization.CurrentLanguage == "Portuguese")
					{	LockScreen(true, "Baixando dados do jogador..."); }
					else
					{	LockScreen(true, "Downloading player data..."); }
				}, (PlayFabError error) => {
					if(LeanLocalization.CurrentLanguage == "Portuguese")
					{	ShowInfo("Erro ao logar no PlayFab usando Facebook.\n" + error.Error + ": " + error.ErrorMessage + ", " + error.ErrorDetails);}
					else
					{	ShowInfo("Error logging into PlayFab using Facebook.\n" + error.Error + ": " + error.ErrorMessage + ", " + error.ErrorDetails); }

					UpdateLoginGUI();
					LockScreen(false, string.Empty);
				});
		}
	}

	public void LoginFacebook()
	{
		// Nothing happens when Facebook is already signed in.
		if (!Facebook.Unity.FB.IsLoggedIn)
		{
			if(LeanLocalization.CurrentLanguage == "Portuguese")
			{	LockScreen(true, "Logando no Facebook..."); }
			else
			{	LockScreen(true, "Logging into Facebook..."); }

			loginManager.FacebookLogin(() => { 
				ShowInfo("Logado no Facebook.");
				UpdateLoginGUI();
				// After the Facebook sign-in, AutoLogin takes the Facebook-backed PlayFab path.
				AutoLogin();
			},
				(string errorMsg) => { ShowInfo("Erro ao logar no Facebook.\n" + errorMsg);
				UpdateLoginGUI();
				LockScreen(false, string.Empty);
				});
		}
	}

	public void LogoutFacebook()
	{
		if (!Facebook.Unity.FB.IsLoggedIn)
		{
			ShowInfo("Erro: não está logado no Facebook.");
		}
		else
		{
			Facebook.Unity.FB.LogOut();
			ShowInfo("Logout feito no Facebook.");
		}
	}

	public void LinkFacebook()
	{
		if (!Facebook.Unity.FB.IsLoggedIn)
		{
			ShowInfo("Não é possível vincular PlayFab ao Facebook,\nporque não foi conectado ao Facebook ainda.");
		} else
		{
			ShowInfo("Vinculando PlayFab ao Facebook...");
			// With ForceLink set to false, a Facebook account already linked to another PlayFab
			// player is left untouched and the request errors instead.
			PlayFabClientAPI.LinkFacebookAccount(
				new LinkFacebookAccountRequest {
					AccessToken = loginManager.FacebookAccessToken, ForceLink = false
				}, (LinkFacebookAccountResult result) => {
					ShowInfo("Vínculo: Logado no PlayFab com sucesso usando Facebook.");
					UpdateLoginGUI();
					LockScreen(true, "Baixando dados do jogador...");
				}, (PlayFabError error) => {
					ShowInfo("Vínculo: Erro ao logar no PlayFab usando Facebook.\n" + error.Error + ": " + error.ErrorMessage + ", " + error.ErrorDetails);
					UpdateLoginGUI();
					LockScreen(false, string.Empty);
				});
		}
	}
	
	public void EnterGame()
	{
		// Locks the screen, then reuses the startup sign-in path.
		LockScreen(true, "Fazendo login...");
		AutoLogin();
	}

	public void Log(string methodName, string msg, bool isError = false)
	{
		// Silent unless debugMode is set; output looks like "[BackendFacade.Init] Inicializando
		// instância."
		if(debugMode)
		{
			if(isError)
				Debug.LogError("[" + methodName + "] " + msg);
			else
				Debug.Log("[" + methodName + "] " + msg);
		}
	}
	
	/// <summary>
	/// Shows info message on GUI
	/// </summary>
	public void ShowInfo(string msg)
	{
		// Does nothing when no info text is assigned.
		if(infoText)
			infoText.text = msg;
	}
	
	/// <summary>
	/// Updates the login GUI.
	/// </summary>
	public void UpdateLoginGUI()
	{
		// Only deviceIdText is checked; the other labels are written together with it.
		if(deviceIdText)
		{
			deviceIdText.text = installId;
			playFabIdText.text = loginManager.PlayFabId;
			facebookName.text  = loginManager.FacebookName;
			// Shows (vazio) when no favName is saved locally.
			localFavName.text  = PlayerPrefs.GetString("favName", "(vazio)");
			playfabFavName.text  = inventoryManager.FavName;
		}
	}

	public void LockScreen(bool lockScreen, string msg = "")
	{
		// Without a locker object the call does nothing, including the text update.
		if(screenLocker)
		{
			screenLocker.SetActive(lockScreen);
			lockerText.text = msg;
		}
	}
}
}
