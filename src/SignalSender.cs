using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Hands an on/off value to whatever is wired to it in the inspector, so a lamp can drive doors or
/// platforms without knowing them.
/// </summary>
public class SignalSender : MonoBehaviour
{
    [Tooltip("Listeners that receive the value at every Send.")]
    [SerializeField] private UnityEvent<bool> onSignal = new UnityEvent<bool>();

    public void Send(bool value) => onSignal.Invoke(value);
}
