using System;
using UnityEngine;

/// <summary>
/// The pause screen. Its buttons call BackBtnClick, RestartBtnClick and ResumeBtnClick, which
/// raise the matching events for PauseMenu; OnShown is raised when it shows, OnHidden on Close.
/// </summary>
public class PauseCanvas : MonoBehaviour
{
    public GameObject blackOutFinal;

    public event Action OnShown;
    public event Action OnHidden;
    public event Action OnBackBtnClick;
    public event Action OnRestartBtnClick;
    public event Action OnResumeBtnClick;

    void OnEnable()
    {
        if (OnShown != null)
        {
            OnShown();
        }
    }

    public void Close()
    {
        if (OnHidden != null)
        {
            OnHidden();
        }
    }

    public void BackBtnClick()
    {
        if (OnBackBtnClick != null)
        {
            OnBackBtnClick();
        }
    }

    public void RestartBtnClick()
    {
        if (OnRestartBtnClick != null)
        {
            OnRestartBtnClick();
        }
    }

    public void ResumeBtnClick()
    {
        if (OnResumeBtnClick != null)
        {
            OnResumeBtnClick();
        }
    }
}
