/*
 * Forwards a popup's confirm and cancel presses to one registered delegate, passing true for
 * confirm and false for cancel; with no delegate set, a press does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfirmPopup : MonoBehaviour
{
	public delegate void OnCloseBtnDlg(bool bValid);

	public GameObject			m_powerUpRoot;

	OnCloseBtnDlg				m_onCloseDlg = null;

	public void SetCloseBtnDlg(OnCloseBtnDlg dlg)
	{
		// Replaces any previously registered delegate.
		m_onCloseDlg = dlg;
	}

	public void OnCloseButtonPush(bool bValid)
	{
		if (m_onCloseDlg != null)
			m_onCloseDlg(bValid);
	}

	public void OnValid()
	{
		OnCloseButtonPush(true);
	}

	public void OnCancel()
	{
		OnCloseButtonPush(false);
	}

	void OnDestroy()
	{

	}
}
