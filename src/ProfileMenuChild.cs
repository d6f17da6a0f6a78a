using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Base class for the various tabs of <see cref="ProfileMenu.Tab"/>
/// </summary>
public abstract class ProfileMenuChild : UIBehaviour
{
    /// <summary>
    /// Method to set the current object to a specified user value
    /// </summary>
    /// <param name="userdata"></param>
    public abstract void SetUserData(object userdata);
}
