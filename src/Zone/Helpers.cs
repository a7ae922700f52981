/*
 * Stateless math, text and combat helpers for the zone code. Angles are measured in the XZ plane,
 * with positive angles turning from +X toward -Z. AngleToTarget, AngleToDirection and the weapon
 * arc check all share this convention, and the arc check combines them with the normalizing
 * helpers.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TelnoVel.Lotus.Zone {

public static class Helpers
{
    // Adjust a value up or down to reach a target value
    public static float AdjustWithRate(float current, float target, float rate)
    {
        // Moves at most rate toward target without overshooting: current 5, target 6, rate 2 gives
        // 6, while current 5, target 1 gives 3.
        if (target > current)
            return MathHelper.Min(current + rate, target);
        if (target < current)
            return MathHelper.Max(current - rate, target);
        return current;
    }

    // Angle to target
    public static float AngleToTarget(Vector3 current, Vector3 target)
    {
        // The Z difference is reversed so a target at -Z gives +Pi/2, matching
        // AngleToDirection(Pi/2) = (0, 0, -1).
        return (float)Math.Atan2(current.Z - target.Z, target.X - current.X);
    }

    public static float AngleToTarget(Vector2 current, Vector2 target)
    {
        return (float)Math.Atan2(current.Y - target.Y, target.X - current.X);
    }

    // Angle to Direction
    public static Vector3 AngleToDirection(float angle)
    {
        return new Vector3((float)Math.Cos(angle), 0, -(float)Math.Sin(angle));
    }

    public static float NormalizeAngleNegativePiToPi(float angle)
    {
        // The result lies in [-Pi, Pi). Each loop step shifts by one full turn, so inputs far
        // outside the range take many iterations.
        while (angle < -MathHelper.Pi)
            angle += MathHelper.TwoPi;
        while (angle >= MathHelper.Pi)
            angle -= MathHelper.TwoPi;
        return angle;
    }

    public static float NormalizeAngleZeroToTwoPi(float angle)
    {
        while (angle < 0)
            angle += MathHelper.TwoPi;
        while (angle >= MathHelper.TwoPi)
            angle -= MathHelper.TwoPi;
        return angle;
    }

    public static bool IsWithinAngle(float angle1, float angle2, float threshold)
    {
        // Wrapping the difference handles the seam: 3.0 and -3.0 differ by 6.0, which wraps to
        // about -0.28, so they count as within 0.3.
        float diff = Math.Abs(NormalizeAngleNegativePiToPi(angle1 - angle2));
        return (diff < threshold);
    }

    public static float AngleBetween(Vector3 v1, Vector3 v2)
    {
        Vector3 n1 = Vector3.Normalize(v1);
        Vector3 n2 = Vector3.Normalize(v2);
        // Clamping keeps rounding error in the dot product from pushing Acos outside its domain
        // and returning NaN.
        return (float)Math.Acos(MathHelper.Clamp(Vector3.Dot(n1, n2), -1.0f, 1.0f));
    }

    public static float DistanceXZ(Vector3 v1, Vector3 v2)
    {
        return Vector2.Distance(new Vector2(v1.X, v1.Z), new Vector2(v2.X, v2.Z));
    }

    // General

    public static Vector2 TextureCenter(Texture2D tex)
    {
        // Integer division happens before the cast, so a width of 5 gives 2, not 2.5.
        return new Vector2((float)(tex.Width / 2), (float)(tex.Height / 2));
    }

    public static int Wrap(int value, int range)
    {
        // Example: Wrap(7, 5) is 2 and Wrap(-7, 5) is 3.
        if (value >= range)
            return value % range;
        while (value < 0)
            value += range;
        return value;
    }
    
    public static bool IsNaN(Vector3 v)
    {
        return float.IsNaN(v.X) || float.IsNaN(v.Y) || float.IsNaN(v.Z);
    }

    // Random

    public static float RandomNextFloat(Random rand, float min, float max)
    {
        return (float)rand.NextDouble() * (max - min) + min;
    }

    public static Vector3 RandomPositionNearby(Random rand, Vector3 pos, float dist)
    {
        float ang = MathHelper.TwoPi * (float)rand.NextDouble();
        // The result's Y is always 0, not pos.Y.
        return new Vector3(pos.X + dist * (float)Math.Cos(ang), 0, pos.Z + dist * (float)Math.Sin(ang));
    }

    public static Vector3 RandomPositionNearby(Random rand, Vector3 pos, float minDist, float maxDist)
    {
        float d = (maxDist - minDist) * (float)rand.NextDouble() + minDist;
        return RandomPositionNearby(rand, pos, d);
    }


    // Text

    public static string WordWrap(SpriteFont font, string text, float maxWidth) {
        float spaceWidth = font.MeasureString(" ").X;
        string[] words = text.Split(' ');
        string ret = string.Empty;
        float curLen = 0f;
        // Splits on single spaces only. A word wider than maxWidth still gets a line of its own
        // without being broken, and the strict less-than sends an exact fit to the next line.
        foreach (string s in words) {
            float wordLen = font.MeasureString(s).X;
            if (curLen == 0f) {
                ret += s; curLen += wordLen;
            } else if (curLen + spaceWidth + wordLen < maxWidth) {
                ret += " " + s; curLen += spaceWidth + wordLen;
            } else {
                ret += "\n" + s; curLen = wordLen;
            }
        }
        return ret;
    }

    // Game

    public static bool CheckWeaponArcAndRange(Entity entity, Entity.Weapon weapon, Entity target, Entity.HardPoint subtarget, bool hitTest)
    {
        if (weapon.state == Entity.Weapon.State.Disabled || weapon.state == Entity.Weapon.State.Destroyed)
            return false;
        if (!weapon.requireTarget)
            return true;
        if (target == null)
            return false;
        Vector3 fromPos = Vector3.Transform(weapon.position, entity.Transform);
        Vector3 toPos = (subtarget != null) ? Vector3.Transform(subtarget.position, target.Transform) : target.Position;
        float angle = AngleToTarget(fromPos, toPos);
        float pos_angle = NormalizeAngleNegativePiToPi(angle - entity.AngularPos);
        float range = Vector3.Distance(fromPos, toPos);
        bool hit = true;
        if (hitTest && weapon.type == Entity.Weapon.Type.Beam) {
            // This is half the angular size of the target as seen from the weapon: radius 10 at
            // range 100 gives about 0.0997 radians, and the beam's aim angle must fall within it.
            float targetRange = (float)Math.Atan2(target.Bounds.Radius, range);
            hit = IsWithinAngle(pos_angle, weapon.angle, targetRange);
        }
        // This parses as (in arc && in range) ? hit : false. Range is extended by the target's
        // bounding radius, so the weapon needs to reach only the target's surface, not its centre.
        return IsWithinAngle(pos_angle, weapon.arcCenter, weapon.arcRange) && range < (weapon.range + target.Bounds.Radius) ? hit : false;
    }

    public static bool CheckWeaponArcAndRange(Entity entity, Entity.Weapon weapon)
    {
        return CheckWeaponArcAndRange(entity, weapon, entity.WeaponTarget(weapon), entity.WeaponSubTarget(weapon), true);
    }
}

}
