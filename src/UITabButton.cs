/*
 * Holds one tab's selected, lock and label visuals. Get fetches or adds the component and runs its
 * setup once, guarded by m_init, so m_text is found even before Unity calls Start.
 */
using UnityEngine;
using UnityEngine.UI;

// 挂在Button上
public class UITabButton : MonoBehaviour
{
    public Image selected_image;
    public Image lock_image;
    public Text m_text;
    private bool m_init = false;

    private bool isLock = false;

    public void Start()
    {
        if (m_init)
        {
            return;
        }
        m_init = true;
        if (null == this.m_text)
        {
            this.m_text = this.GetComponentInChildren<Text>();
        }
    }

    public void SetText(string text)
    {
        this.m_text.text = text;
    }

    public void SetTextColor(Color col)
    {
        this.m_text.color = col;
    }

    public void SetSelected(bool isSelected)
    {
        this.selected_image.gameObject.SetActive(isSelected);
    }

    public void SetLock(bool isLock)
    {
        this.isLock = isLock;
        this.lock_image.gameObject.SetActive(isLock);
        // A locked tab shows the lock image in place of its label, and UITabBehavious ignores
        // clicks on it.
        this.m_text.gameObject.SetActive(!isLock);
    }

    public bool IsLock()
    {
        return this.isLock;
    }

    public static UITabButton Get(GameObject go)
    {
        UITabButton sb = go.GetComponent<UITabButton>();
        if (sb == null)
        {
            sb = go.AddComponent<UITabButton>();
        }
        if (!sb.m_init)
        {
            sb.Start();
        }
        return sb;
    }
}
