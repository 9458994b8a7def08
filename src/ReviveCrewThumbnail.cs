/*
 * Fills one revive dialog thumbnail with a crew portrait sprite name and the crew name.
 */
using BellaRo;
using UnityEngine;

public class ReviveCrewThumbnail : MonoBehaviour
{
    public UISprite CrewPortrait;
    public UILabel LblCrewName;

    public void Set(string portraitSpriteName, string crewName)
    {
        CrewPortrait.spriteName = portraitSpriteName;
        LblCrewName.text = crewName;
    }

}
