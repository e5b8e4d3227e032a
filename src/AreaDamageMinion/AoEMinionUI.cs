/*
 * Returns an area-effect range indicator to its pool. The object is hidden, its width, height and
 * alpha tweens are rewound so the next use starts from the beginning, and the object is removed
 * from the board's active list. The TweenWidth, TweenHeight, TweenAlpha and GameObjectPoolObject
 * components must all be present.
 */
using UnityEngine;

public class AoEMinionUI : MonoBehaviour {

    public void CleanUpUI()
    {
        gameObject.SetActive(false);
        TweenWidth tw = gameObject.GetComponent<TweenWidth>();
        TweenHeight th = gameObject.GetComponent<TweenHeight>();
        TweenAlpha ta = gameObject.GetComponent<TweenAlpha>();
        tw.ResetToBeginning();
        th.ResetToBeginning();
        ta.ResetToBeginning();
        BridafenGameBoard.s_gameBoard.m_activeAOEs.Remove(gameObject.GetComponent<AoEMinionUI>());
        BridafenGameBoard.s_gameBoard.m_aoeRangeManager.ReleaseObject(gameObject.GetComponent<GameObjectPoolObject>());
    }
}
