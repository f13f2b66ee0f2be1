namespace evmevo {
    /// <summary>
    /// ScriptableObject used to configure and save an Evmevo Channel in the Editor
    /// </summary>
    [UnityEngine.CreateAssetMenu(fileName = "EvmevoChannel", menuName = "Evmevo/Channel", order = 0)]
    public class EvmevoChannelSO : UnityEngine.ScriptableObject
    {
        public EvmevoChannel ChannelData = new EvmevoChannel();
    }
}
