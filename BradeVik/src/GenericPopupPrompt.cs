/*
 * Shows a modal alert with a title, a body and up to two buttons, which are built at runtime from
 * prefabs held by the AlertUI that Init creates. Init must run before SetupPrompt, because
 * SetupPrompt writes into that AlertUI. The cancel callback stored by SetupPrompt also decides
 * whether the view may be closed by cancel, and it runs when the view is dismissed.
 */
using UnityEngine;
using System;
using BradeVik.KillerQueenX;

public class GenericPopupPrompt : UIView
{
    
    public GameObject alertPrefab;

    private AlertUI alertUI;

    private Action _onAccept;
    private Action _onCancel;

    private GameObject _acceptBtnGobj;
    private GameObject _cancelBtnGobj;
    
    public override void Init()
    {
        base.Init();
        
        this.alertUI = GameObject.Instantiate(this.alertPrefab, this.transform).GetComponent<AlertUI>();
    }
    
    public override void WillDismiss()
    {
        if (_onCancel != null)
        {
            _onCancel();
        }
    }
    
    public override bool CanBeClosedByCancel()
    {       
        // Without a cancel callback there is nothing to run on dismissal, so cancel-closing is
        // refused.
        return _onCancel != null;
    }
    
    public void SetupPrompt(string title, string body, string okText=null, Action onAccept=null, string cancelText=null, Action onCancel=null)
    {
        this.alertUI.titleText.SetText(title);
        this.alertUI.bodyText.SetText(body);
        
        this._onAccept = onAccept;
        this._onCancel = onCancel;
        
        // Accept Button
        if (_onAccept != null && okText != null)
        {
            // When there is no cancel callback, no cancel button is made, and the lone accept
            // button uses the slanted prefab.
            var prefab = _onCancel == null ? this.alertUI.confirmButtonSlantedPrefab : this.alertUI.confirmButtonPrefab;
            
            this._acceptBtnGobj = GameObject.Instantiate(prefab, this.alertUI.buttonContainer.transform);
            this._acceptBtnGobj.GetComponent<DropShadowText>().SetText(okText);
            
            this._acceptBtnGobj.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
            {
                // A button is added only when both its callback and its label are given, so a
                // callback passed without text is stored but gets no button.
                this.uiManager.CloseOverlay(false);
                this._onAccept();
            });
        }

        // Cancel Button
        if (_onCancel != null && cancelText != null)
        {
            this._cancelBtnGobj = GameObject.Instantiate(this.alertUI.cancelButtonPrefab, this.alertUI.buttonContainer.transform);
            this._cancelBtnGobj.GetComponent<DropShadowText>().SetText(cancelText);
            
            this._cancelBtnGobj.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
            {
                this.uiManager.CloseOverlay(false);
                this._onCancel();
            });
        }
    }
}
