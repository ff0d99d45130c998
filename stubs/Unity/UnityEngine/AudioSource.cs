// Stand-in for UnityEngine.AudioSource (Unity engine): keeps its settings; there is no sound device.
namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] private bool m_Mute;
        [SerializeField] private float m_Volume = 1f;
        [SerializeField] private bool m_Loop;
        [SerializeField] private bool m_PlayOnAwake = true;

        public bool mute { get => m_Mute; set => m_Mute = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool playOnAwake { get => m_PlayOnAwake; set => m_PlayOnAwake = value; }
    }
}
