/*
 * Signs a player in through the Facebook SDK and the PlayFab client API, keeping the resulting
 * PlayFab id, Facebook id, name and access token in fields exposed through read-only properties.
 * Each public operation is asynchronous. It reports back through a success callback and, where it
 * can fail, a failure callback that receives an "error: details" string. Facebook calls expect
 * FacebookInit to have completed first, and the Facebook-based PlayFab login and linking need an
 * active Facebook session. The custom-id login also fetches a Photon token from PlayFab and stores
 * Photon custom authentication values for later connects.
 */
using UnityEngine;
using ExitGames.Client.Photon;
using Facebook.Unity;
using PlayFab;
using PlayFab.ClientModels;

namespace Prototype {
  #region LoginManager
  public class LoginManager : MonoBehaviour {
    string playFabId;
    string facebookId;
    string facebookName;
    string facebookAccessToken;
    
    public enum TestId { none, teste_luiz, teste_bruno, teste_afranio, teste_rodrigo, teste_andre};
    public string PlayFabId { get { return playFabId; } }
    public string FacebookId { get { return facebookId; } }
    public string FacebookName { get { return facebookName; } }
    public string FacebookAccessToken { get { return facebookAccessToken; } }
    
    #region Facebook

    /// <summary>
    /// Invokes the callback from the SDK's init-complete delegate. There is no failure callback,
    /// and the other Facebook methods here rely on this having finished.
    /// </summary>
    public void FacebookInit(System.Action pSuccessCallback) {
      FB.Init(
        delegate() {
          pSuccessCallback();
        }
      );
    }

    public bool isFacebookLoggedIn() {
      return FB.IsLoggedIn;
    }

    /// <summary>
    /// Counts the login as successful when there is no error and it was not cancelled, then caches
    /// the current access token. With loadUserDetails, the Graph call below must also succeed,
    /// filling FacebookId and FacebookName, before the success callback runs.
    /// </summary>
    public void FacebookLogin(System.Action pSuccessCallback, System.Action<string> pFailureCallback, bool loadUserDetails = false) {
      FB.LogInWithReadPermissions(
        null,
        delegate(ILoginResult result) {
          if(result == null || (string.IsNullOrEmpty(result.Error) && !result.Cancelled)) {
            facebookAccessToken = AccessToken.CurrentAccessToken.TokenString;
            if(!loadUserDetails) {
              pSuccessCallback();
            }
            else {
              // Asks the Graph API for the signed-in user's name; the returned dictionary is read
              // for both "id" and "name".
              FB.API("me?fields=name", HttpMethod.GET, delegate(IGraphResult graphResult) {
                if(!string.IsNullOrEmpty(graphResult.Error) || graphResult.Cancelled) {
                  pFailureCallback(graphResult.Error + ": " + graphResult.RawResult);
                  return;
                }
                facebookId = graphResult.ResultDictionary["id"].ToString();
                facebookName = graphResult.ResultDictionary["name"].ToString();
                pSuccessCallback();
              });
            }
          }
          else {
            // Failure text is the SDK error and the raw response joined by ": ".
            pFailureCallback(result.Error + ": " + result.RawResult);
          }
        }
      );
    }

    /// <summary>
    /// Reports failure instead of calling the SDK when no session exists; otherwise it logs out and
    /// calls back at once.
    /// </summary>
    public void LogoutFacebook(System.Action pSuccessCallback, System.Action<string> pFailureCallback) {
      if(!FB.IsLoggedIn) {
        pFailureCallback("Impossible to log out. Not logged in.");
      }
      else {
        FB.LogOut();
        pSuccessCallback();
      }
    }

    #endregion

    #region Playfab

    /// <summary>
    /// Performs no setup and calls back immediately.
    /// </summary>
    public void PlayFabInit(System.Action pSuccessCallback) {
      pSuccessCallback();
    }

    public bool IsPlayFabLoggedIn() {
      return PlayFabClientAPI.IsClientLoggedIn();
    }

    /// <summary>
    /// CreateAccount makes PlayFab create a new account when the custom id is unknown, so this call
    /// also registers new players.
    /// </summary>
    public void PlayFabLoginAnonymous(string customId, System.Action pSuccessCallback, System.Action<string> pFailureCallback) {
      PlayFabClientAPI.LoginWithCustomID(
        new LoginWithCustomIDRequest {
          CreateAccount = true,
          CustomId = customId
        },
        (LoginResult result) => {
          playFabId = result.PlayFabId;
          // Requests a Photon token for the app id in the Photon server settings, and the result
          // goes to AuthenticateWithPhoton or OnPlayFabError. pSuccessCallback below runs without
          // waiting for it, so PhotonNetwork.AuthValues may not be set yet when the caller
          // continues.
          PlayFab.PlayFabClientAPI.GetPhotonAuthenticationToken(new GetPhotonAuthenticationTokenRequest() {
            PhotonApplicationId = PhotonNetwork.PhotonServerSettings.AppID
          }, AuthenticateWithPhoton, OnPlayFabError);
          pSuccessCallback();
        },
        (PlayFabError error) => {
          pFailureCallback(error.Error + ": " + error.ErrorMessage);
        }
      );
    }

    public void PlayFabLoginFacebook(System.Action<string> pSuccessCallback, System.Action<string> pFailureCallback) {
      if(!FB.IsLoggedIn) {
        pFailureCallback("Not logged in Facebook.");
      }
      else {
        facebookAccessToken = AccessToken.CurrentAccessToken.TokenString;
        // CreateAccount is false, so this only signs into an existing PlayFab account already tied
        // to this Facebook account; otherwise the error callback fires.
        PlayFabClientAPI.LoginWithFacebook(
          new LoginWithFacebookRequest {
            CreateAccount = false,
            AccessToken = facebookAccessToken
          },
          (LoginResult result) => {
            playFabId = result.PlayFabId;
            FB.API("me?fields=name", HttpMethod.GET, delegate(IGraphResult graphResult) {
              if(!string.IsNullOrEmpty(graphResult.Error) || graphResult.Cancelled) {
                pFailureCallback(graphResult.Error + ": " + graphResult.RawResult);
                return;
              }
              facebookId = graphResult.ResultDictionary["id"].ToString();
              facebookName = graphResult.ResultDictionary["name"].ToString();
              // The caller receives the Facebook display name.
              pSuccessCallback(facebookName);
            });
          },
          (PlayFabError result) => {
            pFailureCallback(result.Error + ": " + result.ErrorMessage);
          }
        );
      }
    }

    public void PlayFabLinkFacebook(System.Action pSuccessCallback, System.Action<string> pFailureCallback) {
      if(!FB.IsLoggedIn) {
        pFailureCallback("Not logged in Facebook.");
      }
      else {
        facebookAccessToken = AccessToken.CurrentAccessToken.TokenString;
        // Attaches the Facebook account to the player currently signed into PlayFab. With
        // ForceLink false, PlayFab refuses when that Facebook account is already linked to another
        // player.
        PlayFabClientAPI.LinkFacebookAccount(
          new LinkFacebookAccountRequest {
            AccessToken = facebookAccessToken,
            ForceLink = false
          },
          (LinkFacebookAccountResult result) => {
            pSuccessCallback();
          },
          (PlayFabError result) => {
            pFailureCallback(result.Error + ": " + result.ErrorMessage);
          }
        );
      }
    }

    /// <summary>
    /// Builds Photon custom authentication values from the PlayFab id and the token PlayFab issued;
    /// they take effect when Photon next connects.
    /// </summary>
    private void AuthenticateWithPhoton(GetPhotonAuthenticationTokenResult obj)
    {
      Debug.Log("Photon token acquired.  Authentication complete.");
      
      var authValues = new AuthenticationValues();
      authValues.AuthType = CustomAuthenticationType.Custom;
      authValues.AddAuthParameter("username", playFabId);
      authValues.AddAuthParameter("token", obj.PhotonCustomAuthenticationToken);
      
      PhotonNetwork.AuthValues = authValues;
    }

    /// <summary>
    /// Token request errors are only logged; no caller callback is invoked.
    /// </summary>
    private void OnPlayFabError(PlayFabError obj) {
      Debug.Log(obj.GenerateErrorReport());
    }

    #endregion
  }
  #endregion
}
