// Part of the stand-in engine loop written for this project: the per-frame step and the reset of
// the other stand-ins (DOTween, Input System, Mirror, EOS). Not Unity's code.
namespace UnityEngine
{
    internal static class StandIns
    {
        internal static void Frame(float deltaTime)
        {
            DG.Tweening.DOTween.EngineStep(deltaTime);
            Mirror.NetworkManager.EngineFrame();
            InputSystem.InputSystem.EngineFrameEnd();
        }

        internal static void Reset()
        {
            DG.Tweening.DOTween.EngineReset();
            Mirror.NetworkManager.EngineReset();
            EpicTransport.EOSManager.EngineReset();
            InputSystem.InputSystem.EngineReset();
        }
    }
}
