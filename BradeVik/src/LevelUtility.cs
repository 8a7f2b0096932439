/*
 * Chooses a level background sprite and the colour data for one team side. The level's image name
 * selects a colour set from ColorUtility, and the colour picks its Gold, Blue or Purple entry. The
 * sprite is loaded by that same name, with pod as the fallback. The Team overload only converts
 * the team to a colour before delegating.
 */
using BradeVik.KillerQueenX;
using GameLogic;
using UnityEngine;
using ColorUtility = BradeVik.KillerQueenX.ColorUtility;

public class LevelUtility {
    public enum Color { Gold, Blue, Purple }
    public static BackgroundColorSet GetBackgroundColorSet(Level level) {
        BackgroundColorSet colors = null;
        // A null level makes the switch value null, so it falls to the default snailTemple set.
        switch (level?.levelImageName) {
            case "fortress": colors = ColorUtility.fortress; break;
            case "grass": colors = ColorUtility.grass; break;
            case "pod": colors = ColorUtility.pod; break;
            case "tally": colors = ColorUtility.tally; break;
            case "star": colors = ColorUtility.star; break;
            default: colors = ColorUtility.snailTemple; break;
        }
        return colors;
    }

    public static Sprite GetColoredBackgroundImage(Color color, Level level, out BackgroundColorData colorData) {
        string levelImageName = level?.levelImageName;
        BackgroundColorSet colors = GetBackgroundColorSet(level);
        if (color == Color.Purple) {
            colorData = colors.Purple;
        } else if (color == Color.Gold) {
            colorData = colors.Gold;
        } else {
            colorData = colors.Blue;
        }
        // The sprite and the colours resolve separately. For example, a null level gets
        // snailTemple colours but the pod sprite.
        return LoadLevelSprite(levelImageName);
    }

    public static Sprite LoadLevelSprite(string mapName) {
        Sprite sprite = null;
        // A null or empty name skips the lookup and goes straight to the fallback.
        if (mapName != null && mapName != "") {
            sprite = GameManager.GMInstance.assetSystem.LoadAsset<Sprite>(mapName, "Assets/Sprites/UI/Background/" + mapName + ".png");
        } 
        // This also catches a named map whose asset failed to load.
        if (sprite == null) {
            sprite = GameManager.GMInstance.assetSystem.LoadAsset<Sprite>("pod.png", "Assets/Sprites/UI/Background/pod.png"); // engage default
        }
        return sprite;
    }

    public static Sprite GetColoredBackgroundImage(Team team, Level level, out BackgroundColorData colorData) {
        Color color;
        // blackTeam is checked first and overrides the team's colour, giving Purple; Red maps to
        // Gold and every other colour to Blue.
        if (team.blackTeam) {
            color = Color.Purple;
        } else if (team.color == Team.Color.Red) {
            color = Color.Gold;
        } else {
            color = Color.Blue;
        }
        return GetColoredBackgroundImage(color, level, out colorData);
    }
}
