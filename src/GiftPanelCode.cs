using System;
using UnityEngine;

/// <summary>
/// Fades a popup in: SetAlpha sets its alpha, then Update brings it back to 1.
/// </summary>
public class GiftPanelCode : MonoBehaviour
{
    private const float fadeSeconds = 0.5f;

    private DateTime? dtFade;

    private float startAlpha;

    public void SetAlpha(float alpha)
    {
        GetComponent<CanvasGroup>().alpha = alpha;
        this.startAlpha = alpha;
        this.dtFade = DateTime.Now;
    }

    private void Update()
    {
        if (this.dtFade != null)
        {
            var ts = DateTime.Now - this.dtFade.Value;
            var alpha = Math.Min(1, this.startAlpha + (float)ts.TotalSeconds / fadeSeconds);
            GetComponent<CanvasGroup>().alpha = alpha;
            if (alpha >= 1)
            {
                this.dtFade = null;
            }
        }
    }
}
