/*
 * Shared Color32 palette kept in public static fields, plus a helper that formats a colour as a
 * hex string. Upgrades, Artefacts and Gold alias earlier entries: static initializers run top to
 * bottom and Color32 is a struct, so they copy those values once at startup.
 */
using UnityEngine;

namespace General.Colors
{
    public class Colors
    {
        public static Color32 Yellow = new Color32(215, 154, 41, 255);

        public static Color32 YellowBright = new Color32(255, 206, 00, 255);

        public static Color32 Red = new Color32(192, 64, 64, 255);

        public static Color32 Green = new Color32(68, 181, 58, 255);

        public static Color32 Blue = new Color32(139, 194, 221, 255);

        public static Color32 EnemyHealthbar = new Color32(197, 61, 55, 100);

        public static Color32 AllyHealthbar = new Color32(64, 144, 190, 100);

        public static Color32 Orange = new Color32(245, 145, 29, 255);

        public static Color32 Purple = new Color32(255, 0, 238, 255);

        public static Color32 PurpleDeep = new Color32(159, 34, 238, 255);

        public static Color32 Upgrades = PurpleDeep;

        public static Color32 Artefacts = Orange;

        public static Color32 Gold = YellowBright;

        /// <summary>
        /// ToHtmlStringRGBA writes eight hex digits including alpha, so Red yields "#C04040FF".
        /// </summary>
        public static string GetHexCode(Color32 color)
        {
            return "#" + ColorUtility.ToHtmlStringRGBA(color);
        }
    }
}
