/*
 * Lobby popup that offers a Facebook login. The login button asks the FacebookSocialNetwork object
 * to log in and then hides the form, while cancel and back only hide it. No player data is passed
 * to the base form. The show animation slides the content down while the root fades in.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

class FacebookLoginForm : GuiForm
{
  Button fbLoginButton;
  Button cancelButton;


  FacebookSocialNetwork facebook;
  
  FadeSpriteEffect rootFadeEffect;
  MoveControlEffect contentMoveEffect;

  GuiControl ContentPanel;

    
  public FacebookLoginForm(FormManager formManager, FacebookSocialNetwork facebook)
    : base(formManager, null, null)
  {
    this.facebook = facebook;
  }

  public override GuiSceneType Scene
  {
    get { return GuiSceneType.Lobby; }
  }
    
  public override FormType Type
  {
    get { return FormType.FacebookLoginForm; }
  }
    
  public override String PrefabName
  {
    get { return "FacebookLoginForm"; }
  }
    

  public override void Init(GameObject sceneRoot)
  {
    base.Init(sceneRoot);
    if (Root == null || RootControl == null)
      return;
    InitControls();
  }
    
  public void InitControls()
  {
    GuiControl fbButtonGuiControl = RootControl.Find("FacebookButton");
    if (fbButtonGuiControl != null)
    {
      fbLoginButton = fbButtonGuiControl.GetComponent<Button>();
      fbLoginButton.onClick.AddListener(FbLoginButtonButtonClick);
    }
    GuiControl cancelButtonGuiControl = RootControl.Find("CancelButton");
    if (cancelButtonGuiControl != null)
    {
      cancelButton = cancelButtonGuiControl.GetComponent<Button>();
      cancelButton.onClick.AddListener(OnBackButton);
    }
    rootFadeEffect = RootControl.GetComponent<FadeSpriteEffect>();        

    ContentPanel = RootControl.Find("Content");
    if (ContentPanel != null)
    {
      contentMoveEffect = ContentPanel.GetComponent<MoveControlEffect>();
    }
  }
    
  void FbLoginButtonButtonClick()
  {
    // The network and the form manager are null-checked separately, so a login can start without a
    // form manager, and the form still hides without a network.
    if(facebook != null)
    {
      facebook.Login();
    }
    if(formManager != null)
    {
      formManager.PlaySound("click");
      formManager.HideForm(Type);
    }
  }
  
  public override void OnBackButton()
  {
    if(formManager != null)
    {
      formManager.PlaySound("click");
      formManager.HideForm(Type);
    }
  }
  
  public override void PlayShowAnimation()
  {
    if (rootFadeEffect != null)
    {
      rootFadeEffect.AlphaShow(true, 0.3f);
    }
    if (contentMoveEffect != null)
    {
      // The content starts 500 units above its rest position and moves to zero over 0.3 seconds.
      ContentPanel.transform.localPosition = new Vector3(0, 500, 0);
      contentMoveEffect.Move(Vector3.zero, 0.3f);
    }
  }

  public override void ResetShowAnimation()
  {
    if (rootFadeEffect != null)
    {
      rootFadeEffect.SetAlpha(1);
    }
    if (contentMoveEffect != null)
    {
      contentMoveEffect.Stop();
      // Stops any running slide and puts the content straight at its rest position.
      ContentPanel.transform.localPosition = Vector3.zero;
    }
  }

  public override void Dispose()
  {
    // Only the login button's listeners are removed and its reference cleared before the base
    // cleanup.
    if (fbLoginButton != null)
    {
      fbLoginButton.onClick.RemoveAllListeners();
    }
    fbLoginButton = null;
    base.Dispose();
  }
}
