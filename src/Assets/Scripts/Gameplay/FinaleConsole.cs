using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace AlneLin.Prototype
{
    public enum FinaleState { Locked, Jammed, ShotInFlight, Ready, Launching, Launched, Armed, Checking }
}
