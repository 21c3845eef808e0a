/*
 * Drives the end-of-round panel: it animates the skull, kill count, coin reward and experience bar
 * in sequence, then plays out level-ups against fixed cumulative experience thresholds. DPMAnim()
 * uses the receivedCoins and receivedExp fields, while DPMAnim(bool) grants fixed amounts based on
 * victory. Both store the target in newExp and then hand off to LevelSliderAnim. For each
 * threshold crossed, LevelSliderAnim grants currency through the inventory manager, shows the
 * level-up panel and waits until LevelButtonPress is called. It then restarts itself from the
 * threshold value. MainMenu and Play leave the panel, either by disconnecting from Photon and
 * loading a scene or by respawning locally.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Prototype
{
  using UnityEngine.UI;
  using UnityEngine.SceneManagement;

  /// <summary>
  /// Callers set prevExp, prevLevel, playerKills and the received values before starting one of the
  /// DPMAnim coroutines, because every animation step reads those fields.
  /// </summary>
  public class DeathPanelManager : MonoBehaviour
  {
    /// <summary>
    /// Filled from the inventory manager in Play and copied into the Photon player name.
    /// </summary>
    private string FavName;
    /// <summary>
    /// Cumulative experience before the reward. LevelSliderAnim overwrites it with the threshold
    /// value each time a level is gained.
    /// </summary>
    public int prevExp;
    public int prevLevel;
    /// <summary>
    /// Written into deathMessage as a plain number at the start of DPMAnim().
    /// </summary>
    public int playerKills;
    public Text deathMessage;
    public Text killMessage;
    public Text coinsMessage;
    public Text killerInfo;
    public PlayerManager playerManager;
    public Image skullImage;
    public Image coinsImage;
    public Sprite skullSprite;
    public Sprite coinSprite;
    /// <summary>
    /// LevelSliderAnim pulses element 2 on every level-up, so the array needs at least three
    /// images. All of them are faded in together with the level and experience text.
    /// </summary>
    public Image[] expImages;
    public Slider expSlider;
    public Text expText;
    public Text levelText;
    /// <summary>
    /// Setting this true, for example from the inspector, replays DPMAnim() once.
    /// </summary>
    public bool testAnim;
    /// <summary>
    /// Activated and filled with the new level and rewards on each level-up. Its button is expected
    /// to call LevelButtonPress so the slider animation can continue.
    /// </summary>
    public LevelUpPanel levelUp;
    /// <summary>
    /// Handshake flag: LevelButtonPress sets it and LevelSliderAnim clears it after its wait loop
    /// sees it. This stops a stale press from skipping the next level-up.
    /// </summary>
    private bool levelButtonPressed;
    /// <summary>
    /// Target cumulative experience that LevelSliderAnim animates towards. Each DPMAnim overload
    /// sets it before the slider runs.
    /// </summary>
    private int newExp;

    /// <summary>
    /// Coin total counted up in DPMAnim(). The parameterless overload also adds receivedExp to
    /// prevExp to form newExp.
    /// </summary>
    public int receivedCoins;
    public int receivedExp;

    private void Start()
    {
    }

    private void Update()
    {
      // The flag is cleared right after the start so the coroutine launches only once per request
      // instead of once per frame.
      if (testAnim)
      {
        StartCoroutine(DPMAnim());
        testAnim = false;
      }
    }

    /// <summary>
    /// Releases the wait loop in LevelSliderAnim that holds after a level-up.
    /// </summary>
    public void LevelButtonPress()
    {
      levelButtonPressed = true;
    }

    public void PlayerDied()
    {

    }

    /// <summary>
    /// PlayerManager.inGame is cleared before leaving. A connected session is dropped and sent to
    /// "NovoMenu", while an unconnected one goes to "login".
    /// </summary>
    public void MainMenu()
    {
      PlayerManager.inGame = false;

      if (PhotonNetwork.connectionState == ConnectionState.Connected)
      {
        PhotonNetwork.Disconnect();
        SceneManager.LoadScene("NovoMenu");
      }
      else
        SceneManager.LoadScene("login");
    }

    /// <summary>
    /// Online, the player leaves the room by disconnecting and loading "05LaunchScene". Offline,
    /// the existing PlayerManager respawns the player in place.
    /// </summary>
    public void Play()
    {
      if (PhotonNetwork.connectionState == ConnectionState.Connected)
      {
        PlayerManager.inGame = false;
        PhotonNetwork.Disconnect();
        SceneManager.LoadScene("05LaunchScene");
        // SceneManager.LoadScene takes effect on a later frame, so these lines still run. They set
        // the Photon player name from the inventory's FavName before the launch scene loads.
        FavName = BackendFacade.Instance.inventoryManager.FavName;
        PhotonNetwork.playerName = FavName;
        return;
      }

      playerManager.Respawn();
    }

    /// <summary>
    /// Shows the full death sequence. The skull and kill count appear first, the received coins
    /// count up, the experience bar fades in at the old value, and finally LevelSliderAnim animates
    /// towards prevExp + receivedExp.
    /// </summary>
    public IEnumerator DPMAnim()
    {
      skullImage.sprite = skullSprite;
      // Started without waiting, so the skull fades in alongside the kill message fade that the
      // next yield waits on.
      StartCoroutine(FadeImageIn(skullImage));
      // deathMessage shows the kill count, not a text message.
      deathMessage.text = playerKills.ToString();
      yield return StartCoroutine(FadeTextIn(killMessage));
      StartCoroutine(FocusObj(skullImage.transform));
      StartCoroutine(FocusText(coinsMessage));
      StartCoroutine(FadeImageIn(coinsImage));
      coinsMessage.text = "+0";
      yield return StartCoroutine(FadeTextIn(coinsMessage));
      // Counts the coin text up over about one second of game time. For example, with
      // receivedCoins = 120 and c = 0.25, CeilToInt(30.0) shows "+30".
      for (float c = 0.0f; c < 1.0f; c += Time.deltaTime)
      {
        coinsMessage.text = "+" + (Mathf.CeilToInt(receivedCoins * c));
        yield return new WaitForFixedUpdate();
      }
      // The loop stops before c reaches 1, so the exact total is written here.
      coinsMessage.text = "+" + receivedCoins;
      StartCoroutine(FocusText(coinsMessage));
      yield return StartCoroutine(FocusObj(coinsImage.transform));

      // Computed before the bar appears, because LevelSliderAnim reads newExp as its end point.
      newExp = prevExp + receivedExp;

      levelText.text = prevLevel.ToString();

      // Experience is cumulative, and each level has a fixed total cap: level 1 uses 100, level 2
      // uses 500, up to 100000 at level 9. For example, prevLevel = 2 and prevExp = 300 shows
      // "300/500" with the slider at 0.6.
      switch (prevLevel)
      {
        case 1:
          expText.text = prevExp + "/100";
          expSlider.value = (float)prevExp / 100;
          break;
        case 2:
          expText.text = prevExp + "/500";
          expSlider.value = (float)prevExp / 500;
          break;
        case 3:
          expText.text = prevExp + "/1500";
          expSlider.value = (float)prevExp / 1500;
          break;
        case 4:
          expText.text = prevExp + "/3000";
          expSlider.value = (float)prevExp / 3000;
          break;
        case 5:
          expText.text = prevExp + "/5000";
          expSlider.value = (float)prevExp / 5000;
          break;
        case 6:
          expText.text = prevExp + "/10000";
          expSlider.value = (float)prevExp / 10000;
          break;
        case 7:
          expText.text = prevExp + "/25000";
          expSlider.value = (float)prevExp / 25000;
          break;
        case 8:
          expText.text = prevExp + "/50000";
          expSlider.value = (float)prevExp / 50000;
          break;
        case 9:
          expText.text = prevExp + "/100000";
          expSlider.value = (float)prevExp / 100000;
          break;
        // Levels outside 1 to 9 show only the raw number and leave the slider where it is.
        default:
          expText.text = prevExp + "";
          break;
      }

      float alpha = 0.0f;

      // Fades the bar, its images and both labels in together, keeping their colours. At twice
      // delta time this takes about half a second.
      while (alpha < 1.0f)
      {
        foreach (Image i in expImages)
        {
          i.color = new Color(i.color.r, i.color.g, i.color.b, alpha);
        }
        expText.color = new Color(expText.color.r, expText.color.g, expText.color.b, alpha);
        levelText.color = new Color(levelText.color.r, levelText.color.g, levelText.color.b, alpha);
        yield return new WaitForFixedUpdate();
        alpha += Time.deltaTime * 2.0f;
      }

      // The fade loop exits just below 1, so full opacity is set explicitly.
      foreach (Image i in expImages)
      {
        i.color = new Color(i.color.r, i.color.g, i.color.b, 1.0f);
      }
      expText.color = new Color(expText.color.r, expText.color.g, expText.color.b, 1.0f);
      levelText.color = new Color(levelText.color.r, levelText.color.g, levelText.color.b, 1.0f);

      yield return new WaitForSeconds(0.2f);

      // The yield ends when the first LevelSliderAnim finishes, either at a level-up or at newExp.
      // Later segments started after a level-up run on their own and are not awaited here.
      yield return StartCoroutine(LevelSliderAnim(prevExp));
    }


    /// <summary>
    /// Match-result variant that ignores receivedCoins, receivedExp and the skull. A win gives 15
    /// experience and 50 coins, and a loss gives 5 experience and 0 coins.
    /// </summary>
    public IEnumerator DPMAnim(bool victory)
    {
      newExp = prevExp + (victory == true ? 15 : 5);

      StartCoroutine(FadeImageIn(coinsImage));
      coinsMessage.text = "+0";
      // Not awaited, so the coin label fades in while the experience bar fades in.
      StartCoroutine(FadeTextIn(coinsMessage));

      levelText.text = prevLevel.ToString();

      switch (prevLevel)
      {
        case 1:
          expText.text = prevExp + "/100";
          expSlider.value = (float)prevExp / 100;
          break;
        case 2:
          expText.text = prevExp + "/500";
          expSlider.value = (float)prevExp / 500;
          break;
        case 3:
          expText.text = prevExp + "/1500";
          expSlider.value = (float)prevExp / 1500;
          break;
        case 4:
          expText.text = prevExp + "/3000";
          expSlider.value = (float)prevExp / 3000;
          break;
        case 5:
          expText.text = prevExp + "/5000";
          expSlider.value = (float)prevExp / 5000;
          break;
        case 6:
          expText.text = prevExp + "/10000";
          expSlider.value = (float)prevExp / 10000;
          break;
        case 7:
          expText.text = prevExp + "/25000";
          expSlider.value = (float)prevExp / 25000;
          break;
        case 8:
          expText.text = prevExp + "/50000";
          expSlider.value = (float)prevExp / 50000;
          break;
        case 9:
          expText.text = prevExp + "/100000";
          expSlider.value = (float)prevExp / 100000;
          break;
        default:
          expText.text = prevExp + "";
          break;
      }

      float alpha = 0.0f;

      // This fade steps by one delta time, so it takes about one second, twice as long as in
      // DPMAnim().
      while (alpha < 1.0f)
      {
        foreach (Image i in expImages)
        {
          i.color = new Color(i.color.r, i.color.g, i.color.b, alpha);
        }
        expText.color = new Color(expText.color.r, expText.color.g, expText.color.b, alpha);
        levelText.color = new Color(levelText.color.r, levelText.color.g, levelText.color.b, alpha);
        yield return new WaitForFixedUpdate();
        alpha += Time.deltaTime;
      }

      foreach (Image i in expImages)
      {
        i.color = new Color(i.color.r, i.color.g, i.color.b, 1.0f);
      }
      expText.color = new Color(expText.color.r, expText.color.g, expText.color.b, 1.0f);
      levelText.color = new Color(levelText.color.r, levelText.color.g, levelText.color.b, 1.0f);

      // The coin count starts only after the coin icon pulse finishes. It then runs at double
      // speed, taking about half a second.
      yield return StartCoroutine(FocusObj(coinsImage.transform));
      for (float c = 0.0f; c < 1.0f; c += Time.deltaTime * 2)
      {
        coinsMessage.text = "+" + (Mathf.CeilToInt((victory == true ? 50 : 0) * c));
        yield return new WaitForFixedUpdate();
      }
      // Writes the exact final amount, because the count loop stops below 1.
      coinsMessage.text = "+" + (victory == true ? 50 : 0);
      StartCoroutine(FocusText(coinsMessage));
      yield return new WaitForSeconds(0.2f);

      // Starts from prevExp, which still holds the pre-reward value, and animates to newExp as set
      // at the top of this method.
      yield return StartCoroutine(LevelSliderAnim(prevExp));
    }

    /// <summary>
    /// Pulses a label's font size up by about a third and back, then restores the size read at the
    /// start.
    /// </summary>
    private IEnumerator FocusText(Text t)
    {
      int fs = t.fontSize;
      // Starting at 0.001 rather than 0 makes the first frame already larger. For example, with
      // fontSize 30, CeilToInt(0.03) adds 1, giving 31, and c = 0.2 gives 30 + 6 = 36.
      for (float c = 0.001f; c < 0.33f; c += Time.deltaTime)
      {
        t.fontSize = fs + (Mathf.CeilToInt(c * fs));
        yield return new WaitForFixedUpdate();
      }
      for (float c = 0.33f; c > 0.001f; c -= Time.deltaTime)
      {
        t.fontSize = fs + (Mathf.CeilToInt(c * fs));
        yield return new WaitForFixedUpdate();
      }
      // The down loop can stop one step above zero, so the original size is restored exactly here.
      t.fontSize = fs;
    }

    /// <summary>
    /// Fades an image in over about a third of a second. The colour is forced to white, so any tint
    /// set in the editor is replaced.
    /// </summary>
    private IEnumerator FadeImageIn(Image i)
    {
      for (float alpha = 0.0f; alpha < 1.0f; alpha += Time.deltaTime * 3.0f)
      {
        // Unlike FadeTextIn, only the alpha here comes from the loop; red, green and blue are
        // fixed at 1.
        i.color = new Color(1, 1, 1, alpha);
        yield return new WaitForFixedUpdate();
      }
      i.color = new Color(1, 1, 1, 1);
    }

    /// <summary>
    /// Fades a label in over about a third of a second, keeping its current red, green and blue.
    /// </summary>
    private IEnumerator FadeTextIn(Text t)
    {
      for (float alpha = 0.0f; alpha < 1.0f; alpha += Time.deltaTime * 3.0f)
      {
        t.color = new Color(t.color.r, t.color.g, t.color.b, alpha);
        yield return new WaitForFixedUpdate();
      }
      t.color = new Color(t.color.r, t.color.g, t.color.b, 1);
    }
    /// <summary>
    /// Mirror of FadeImageIn: it ends fully transparent and also forces the colour to white.
    /// </summary>
    private IEnumerator FadeImageOut(Image i)
    {
      for (float alpha = 1.0f; alpha > 0.0f; alpha -= Time.deltaTime * 3.0f)
      {
        i.color = new Color(1, 1, 1, alpha);
        yield return new WaitForFixedUpdate();
      }
      i.color = new Color(1, 1, 1, 0);
    }

    private IEnumerator FadeTextOut(Text t)
    {
      for (float alpha = 1.0f; alpha > 0.0f; alpha -= Time.deltaTime * 3.0f)
      {
        t.color = new Color(t.color.r, t.color.g, t.color.b, alpha);
        yield return new WaitForFixedUpdate();
      }
      t.color = new Color(t.color.r, t.color.g, t.color.b, 0);
    }

    /// <summary>
    /// Fades the skull and the death message out together over about a third of a second, ending at
    /// alpha 0.
    /// </summary>
    private IEnumerator FadeAllOut()
    {
      for (float alpha = 1.0f; alpha > 0.0f; alpha -= Time.deltaTime * 3.0f)
      {
        skullImage.color = new Color(1, 1, 1, alpha);
        deathMessage.color = new Color(deathMessage.color.r, deathMessage.color.g, deathMessage.color.b, alpha);
        yield return new WaitForFixedUpdate();
      }
      skullImage.color = new Color(1, 1, 1, 0);
      deathMessage.color = new Color(deathMessage.color.r, deathMessage.color.g, deathMessage.color.b, 0);
    }

    /// <summary>
    /// Scales a transform up to about 1.33 and back over roughly two thirds of a second.
    /// </summary>
    private IEnumerator FocusObj(Transform t)
    {
      for (float c = 0.0f; c < 0.33f; c += Time.deltaTime)
      {
        // The two-argument Vector3 constructor sets z to 0 while the pulse runs. Only the final
        // reset puts z back to 1.
        t.localScale = new Vector3(1 + c, 1 + c);
        yield return new WaitForFixedUpdate();
      }
      for (float c = 0.33f; c > 0.0f; c -= Time.deltaTime)
      {
        t.localScale = new Vector3(1 + c, 1 + c);
        yield return new WaitForFixedUpdate();
      }
      t.localScale = new Vector3(1, 1, 1);
    }

    /// <summary>
    /// Animates the experience bar from the given value to newExp. If the current level's cap is
    /// reached on the way, it awards that level, waits for LevelButtonPress, then starts a fresh
    /// copy from the cap and ends itself. This chains across as many levels as the gain covers.
    /// </summary>
    private IEnumerator LevelSliderAnim(int experience)
    {
      // Shows the starting value before the loop, so a restarted segment first shows the cap it
      // starts from under the new level's cap.
      switch (prevLevel)
      {
        case 1:
          expText.text = experience + "/100";
          expSlider.value = (float)experience / 100;
          break;
        case 2:
          expText.text = experience + "/500";
          expSlider.value = (float)experience / 500;
          break;
        case 3:
          expText.text = experience + "/1500";
          expSlider.value = (float)experience / 1500;
          break;
        case 4:
          expText.text = experience + "/3000";
          expSlider.value = (float)experience / 3000;
          break;
        case 5:
          expText.text = experience + "/5000";
          expSlider.value = (float)experience / 5000;
          break;
        case 6:
          expText.text = experience + "/10000";
          expSlider.value = (float)experience / 10000;
          break;
        case 7:
          expText.text = experience + "/25000";
          expSlider.value = (float)experience / 25000;
          break;
        case 8:
          expText.text = experience + "/50000";
          expSlider.value = (float)experience / 50000;
          break;
        case 9:
          expText.text = experience + "/100000";
          expSlider.value = (float)experience / 100000;
          break;
        default:
          expText.text = experience + "";
          break;
      }

      int startExp = experience;

      // Interpolation runs at twice delta time, so each segment takes about half a second. The
      // loop has no condition and leaves only through the break at the bottom or a level-up.
      for (float c = 0.01f; true; c += Time.deltaTime * 2)
      {
        // Linear step from the start value to newExp, truncated to an integer. For example, from
        // 80 towards 130 at c = 0.5, it shows 80 + (int)25 = 105.
        experience = startExp + (int)((newExp - startExp) * c);
        // c passes 1 on the last pass, so the value is pinned to newExp. That pass is drawn and
        // then the loop ends.
        if (c > 1.0f)
        {
          experience = newExp;
        }
        switch (prevLevel)
        {
          case 1:
            expText.text = experience + "/100";
            expSlider.value = (float)experience / 100;
            // In the 80 to 130 example, 105 reaches 100 here, so level 1 is completed with
            // experience still left to show.
            if (experience >= 100)
            {
              expText.text = 100 + "/100";
              // Reads the number back from the label, so levelText must still hold the integer
              // written by DPMAnim or by an earlier level-up.
              levelText.text = "" + (int.Parse(levelText.text) + 1);
              // Pulses the third experience image while the level label pulse below is awaited.
              StartCoroutine(FocusObj(expImages[2].transform));
              yield return StartCoroutine(FocusText(levelText));
              prevLevel++;
              // prevLevel and prevExp now describe the new level, so the restarted segment uses
              // the next cap.
              prevExp = 100;

              // Level 2 rewards: 250 CO and 50 GE. Each later level sends larger amounts through
              // the same calls, ending with 50000 CO and 500 GE for level 10.
              BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 250);
              BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.GE, 50);

              // The stored level is set directly to the level just reached, rather than derived
              // from prevLevel.
              BackendFacade.Instance.inventoryManager.PlayerLevel = 2;

              levelUp.SetupPanel(2, 250, 50);
              levelUp.gameObject.SetActive(true);

              // Saved before the wait, so the level and currency changes are stored even if the
              // player never presses the panel button.
              BackendFacade.Instance.inventoryManager.Save();

              // Polls once per rendered frame until LevelButtonPress sets the flag.
              while (levelButtonPressed == false)
              {
                yield return new WaitForEndOfFrame();
              }
              levelButtonPressed = false;

              // Continues the same gain from the cap under level 2. In the example, that segment
              // goes from "100/500" to "130/500".
              StartCoroutine(LevelSliderAnim(100));

              // Ends this segment right away, so any coroutine waiting on it resumes while the
              // restarted segment keeps animating.
              yield break;
            }
            break;
          case 2:
            expText.text = experience + "/500";
            expSlider.value = (float)experience / 500;
            if (experience >= 500)
            {
              expText.text = 500 + "/500";
              levelText.text = "" + (int.Parse(levelText.text) + 1);
              StartCoroutine(FocusObj(expImages[2].transform));
              yield return StartCoroutine(FocusText(levelText));
              prevLevel++;
              prevExp = 500;

              BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 500);
              BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.GE, 100);

              BackendFacade.Instance.inventoryManager.PlayerLevel = 3;

              levelUp.SetupPanel(3, 500, 100);
              levelUp.gameObject.SetActive(true);

              BackendFacade.Instance.inventoryManager.Save();

              while (levelButtonPressed == false)
              {
                yield return new WaitForEndOfFrame();
              }
              levelButtonPressed = false;

              StartCoroutine(LevelSliderAnim(500));

              yield break;
            }
            break;
          case 3:
            expText.text = experience + "/1500";
            expSlider.value = (float)experience / 1500;
            if (experience >= 1500)
            {
              expText.text = 1500 + "/1500";
              levelText.text = "" + (int.Parse(levelText.text) + 1);
              StartCoroutine(FocusObj(expImages[2].transform));
              yield return StartCoroutine(FocusText(levelText));
              prevLevel++;
              prevExp = 1500;

              BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 1000);
              BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.GE, 150);

              BackendFacade.Instance.inventoryManager.PlayerLevel = 4;

              levelUp.SetupPanel(4, 1000, 150);
              levelUp.gameObject.SetActive(true);

              BackendFacade.Instance.inventoryManager.Save();

              while (levelButtonPressed == false)
              {
                yield return new WaitForEndOfFrame();
              }
              levelButtonPressed = false;

              StartCoroutine(LevelSliderAnim(1500));

              yield break;
            }
            break;
          case 4:
            expText.text = experience + "/3000";
            expSlider.value = (float)experience / 3000;
            if (experience >= 3000)
            {
              expText.text = 3000 + "/3000";
              levelText.text = "" + (int.Parse(levelText.text) + 1);
              StartCoroutine(FocusObj(expImages[2].transform));
              yield return StartCoroutine(FocusText(levelText));
              prevLevel++;
              prevExp = 3000;

              BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 1500);
              BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.GE, 200);

              BackendFacade.Instance.inventoryManager.PlayerLevel = 5;

              levelUp.SetupPanel(5, 1500, 200);
              levelUp.gameObject.SetActive(true);

              BackendFacade.Instance.inventoryManager.Save();

              while (levelButtonPressed == false)
              {
                yield return new WaitForEndOfFrame();
              }
              levelButtonPressed = false;

              StartCoroutine(LevelSliderAnim(3000));

              yield break;
            }
            break;
          case 5:
            expText.text = experience + "/5000";
            expSlider.value = (float)experience / 5000;
            if (experience >= 5000)
            {
              expText.text = 5000 + "/5000";
              levelText.text = "" + (int.Parse(levelText.text) + 1);
              StartCoroutine(FocusObj(expImages[2].transform));
              yield return StartCoroutine(FocusText(levelText));
              prevLevel++;
              prevExp = 5000;

              BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 2000);
              BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.GE, 250);

              BackendFacade.Instance.inventoryManager.PlayerLevel = 6;

              levelUp.SetupPanel(6, 2000, 250);
              levelUp.gameObject.SetActive(true);

              BackendFacade.Instance.inventoryManager.Save();

              while (levelButtonPressed == false)
              {
                yield return new WaitForEndOfFrame();
              }
              levelButtonPressed = false;

              StartCoroutine(LevelSliderAnim(5000));

              yield break;
            }
            break;
          case 6:
            expText.text = experience + "/10000";
            expSlider.value = (float)experience / 10000;
            if (experience >= 10000)
            {
              expText.text = 10000 + "/10000";
              levelText.text = "" + (int.Parse(levelText.text) + 1);
              StartCoroutine(FocusObj(expImages[2].transform));
              yield return StartCoroutine(FocusText(levelText));
              prevLevel++;
              prevExp = 10000;

              BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 5000);
              BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.GE, 300);

              BackendFacade.Instance.inventoryManager.PlayerLevel = 7;

              levelUp.SetupPanel(7, 5000, 300);
              levelUp.gameObject.SetActive(true);

              BackendFacade.Instance.inventoryManager.Save();

              while (levelButtonPressed == false)
              {
                yield return new WaitForEndOfFrame();
              }
              levelButtonPressed = false;

              StartCoroutine(LevelSliderAnim(10000));

              yield break;
            }
            break;
          case 7:
            expText.text = experience + "/25000";
            expSlider.value = (float)experience / 25000;
            if (experience >= 25000)
            {
              expText.text = 25000 + "/25000";
              levelText.text = "" + (int.Parse(levelText.text) + 1);
              StartCoroutine(FocusObj(expImages[2].transform));
              yield return StartCoroutine(FocusText(levelText));
              prevLevel++;
              prevExp = 25000;

              BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 15000);
              BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.GE, 350);

              BackendFacade.Instance.inventoryManager.PlayerLevel = 8;

              levelUp.SetupPanel(8, 15000, 350);
              levelUp.gameObject.SetActive(true);

              BackendFacade.Instance.inventoryManager.Save();

              while (levelButtonPressed == false)
              {
                yield return new WaitForEndOfFrame();
              }
              levelButtonPressed = false;

              StartCoroutine(LevelSliderAnim(25000));

              yield break;
            }
            break;
          case 8:
            expText.text = experience + "/50000";
            expSlider.value = (float)experience / 50000;
            if (experience >= 50000)
            {
              expText.text = 50000 + "/50000";
              levelText.text = "" + (int.Parse(levelText.text) + 1);
              StartCoroutine(FocusObj(expImages[2].transform));
              yield return StartCoroutine(FocusText(levelText));
              prevLevel++;
              prevExp = 50000;

              BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 25000);
              BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.GE, 400);

              BackendFacade.Instance.inventoryManager.PlayerLevel = 9;

              levelUp.SetupPanel(9, 25000, 400);
              levelUp.gameObject.SetActive(true);

              BackendFacade.Instance.inventoryManager.Save();

              while (levelButtonPressed == false)
              {
                yield return new WaitForEndOfFrame();
              }
              levelButtonPressed = false;

              StartCoroutine(LevelSliderAnim(50000));

              yield break;
            }
            break;
          // Level 9 is the last level with a cap. Reaching 100000 moves to level 10, and from then
          // on the default case shows only the raw total.
          case 9:
            expText.text = experience + "/100000";
            expSlider.value = (float)experience / 100000;
            if (experience >= 100000)
            {
              // The level-9 cap is shown without a "/" denominator.
              expText.text = 100000 + "";
              levelText.text = "" + (int.Parse(levelText.text) + 1);
              StartCoroutine(FocusObj(expImages[2].transform));
              yield return StartCoroutine(FocusText(levelText));
              prevLevel++;
              prevExp = 100000;

              BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.CO, 50000);
              BackendFacade.Instance.inventoryManager.AddCurrencyToServer(InventoryManager.CurrencyId.GE, 500);

              BackendFacade.Instance.inventoryManager.PlayerLevel = 10;

              levelUp.SetupPanel(10, 50000, 500);
              levelUp.gameObject.SetActive(true);

              BackendFacade.Instance.inventoryManager.Save();

              while (levelButtonPressed == false)
              {
                yield return new WaitForEndOfFrame();
              }
              levelButtonPressed = false;

              StartCoroutine(LevelSliderAnim(100000));

              yield break;
            }
            break;
          // Level 10 and any unlisted level show only the number, with no slider change and no
          // further level-ups.
          default:
            expText.text = experience + "";
            break;
        }
        // Each step waits for a fixed update before the next value, so the pace follows the
        // physics step.
        yield return new WaitForFixedUpdate();

        // Checked after the yield, so the final newExp value stays on screen for one step before
        // the coroutine ends.
        if (c > 1.0f)
          break;
      }


    }
  }
}
