/*
 * Moves a model along a Catmull-Rom spline through timed positions and turns it to face the way it
 * travels. Game code builds a list of CurveModelAnimationFrame values with rising times and passes
 * it to CatmullRomCurveModelAnimation. It then calls Update once per frame with the elapsed time
 * and reads Position and Rotation. Update finds the key segment that holds the current time,
 * interpolates each axis with MathHelper.CatmullRom, and derives a yaw from the step since the
 * previous call. The static quaternion helpers build spherical spline (squad) interpolation from
 * log, exp and slerp.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace XNA4ModelAnimation
{
    /// <summary>
    /// A single frame of model
    /// </summary>
    public class CurveModelAnimationFrame
    {
        public Vector3 Position { get; private set; }
        /// <summary>
        /// Offset from the start of the animation; the last frame's Time is the cycle length that
        /// Update wraps or stops at.
        /// </summary>
        public TimeSpan Time { get; private set; }

        public CurveModelAnimationFrame(Vector3 Position, TimeSpan Time)
        {
            this.Position = Position;
            this.Time = Time;
        }
    }

    public class CatmullRomCurveModelAnimation
    {
        public Vector3 Position { get; private set; }
        public Quaternion Rotation { get; private set; }

        /// <summary>
        /// Keys must be in ascending Time order; the constructor replaces this empty list with the
        /// caller's list object itself, so later edits to that list change the path.
        /// </summary>
        List<CurveModelAnimationFrame> frames = new List<CurveModelAnimationFrame>();
        /// <summary>
        /// Total time fed to Update since construction; it only grows, and looping works on a
        /// folded copy.
        /// </summary>
        TimeSpan elapsedTime = TimeSpan.FromSeconds(0);
        bool loop;
        /// <summary>
        /// Position from the previous Update, used to get the direction of travel.
        /// </summary>
        Vector3 PreviousPosition;
        /// <summary>
        /// Kept between calls so that the clamped end state can reuse the last computed yaw.
        /// </summary>
        float heading = 0;
        
        public CatmullRomCurveModelAnimation(List<CurveModelAnimationFrame> Frames, bool Loop)
        {
            frames = Frames;
            loop = Loop;
            // Requires at least one frame here, and Update needs at least two because it reads
            // frames[i + 1].
            Position = Frames[0].Position;
            PreviousPosition = Position;
        }

        public void Update(TimeSpan Elapsed)
        {
            elapsedTime += Elapsed;
            // Example for looping: total 21 s and elapsed 45 s folds to 24 s, then to 3 s.
            TimeSpan timeline = elapsedTime;
            TimeSpan frameTotal = frames[frames.Count - 1].Time;

            if (loop)
            {
                while (timeline > frameTotal)
                {
                    timeline -= frameTotal;
                }
            }
            else
            {
                if (timeline > frameTotal)
                {
                    // Once past the end without looping, the model is pinned to the last key and
                    // keeps the yaw from its final step of travel.
                    Position = frames[frames.Count - 1].Position;
                    Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, heading);
                    return;
                }
            }

            // Linear scan that stops at the first i whose next key time is not below timeline, so
            // a time equal to a key time stays in the earlier segment with fraction 1. Example
            // keys at 0, 3, 6 s and timeline 4 s gives i = 1, 1 s into the segment, and fraction
            // 1/3.
            int i = 0;
            while (frames[i + 1].Time < timeline)
            {
                i++;
            }

            timeline -= frames[i].Time;
            float fraction = (float)(timeline.TotalSeconds / (frames[i + 1].Time - frames[i].Time).TotalSeconds);

            // The curve passes through frames[i] at fraction 0 and frames[i + 1] at fraction 1,
            // with the outer two keys shaping it. With eight frames (max 7), i = 0 takes index 6
            // as the point before, and i = 6 takes index 1 as the point after i + 1.
            Position = catmullRom3D(
                frames[wrap(i - 1, frames.Count-1)].Position,
                frames[wrap(i, frames.Count - 1)].Position,
                frames[wrap(i + 1, frames.Count - 1)].Position,
                frames[wrap(i + 2, frames.Count - 1)].Position,
                fraction);

            // Runs on every animated frame.
            System.Diagnostics.Trace.WriteLine("Position=" + Position);

            //方向vectorの計算 Rotationに用いる 計算結果は逆になる・・・
            Vector3 Dir = PreviousPosition - Position;
            // Dir points from the current position back to the previous one. Example: travel
            // toward +X gives Dir (-1, 0, 0), and Atan2(-1, 0) is -π/2.
            Dir.Normalize();
            // Yaw about the Y axis comes only from X and Z; the vertical part of the step changes
            // the angle only through normalization.
            heading = (float)Math.Atan2(Dir.X, Dir.Z);
            System.Diagnostics.Trace.WriteLine("Dir=" + Dir + " heading=" + MathHelper.ToDegrees(heading));

            Rotation = Quaternion.CreateFromAxisAngle(Vector3.Up, heading);
            // Stored last, so that the next call measures only that frame's own step.
            PreviousPosition = Position;
        }

        /// <summary>
        /// Applies scalar Catmull-Rom to each axis separately, so the 3D curve is the per-axis
        /// spline.
        /// </summary>
        Vector3 catmullRom3D(
            Vector3 v1,
            Vector3 v2,
            Vector3 v3,
            Vector3 v4,
            float fraction)
        {
            return new Vector3(
                MathHelper.CatmullRom(v1.X, v2.X, v3.X, v4.X, fraction),
                MathHelper.CatmullRom(v1.Y, v2.Y, v3.Y, v4.Y, fraction),
                MathHelper.CatmullRom(v1.Z, v2.Z, v3.Z, v4.Z, fraction));
        }

        /// <summary>
        /// Folds by steps of max rather than max + 1: with max 7, 8 becomes 1 and -1 becomes 6.
        /// </summary>
        int wrap(int value, int max)
        {
            while (value > max)
            {
                value -= max;
            }
            while (value < 0)
            {
                value += max;
            }
            return value;
        }

        /// <summary>
        /// Derivative with respect to fraction of the same Catmull-Rom polynomial, giving the
        /// curve's velocity direction; at fraction 0 it reduces to 0.5 * (v3 - v1).
        /// </summary>
        Vector3 getTangent(
            Vector3 v1,
            Vector3 v2,
            Vector3 v3,
            Vector3 v4,
            float fraction)
        {
            float squared = fraction * fraction;
            return v1 * 0.5f * (-3 * squared + 4 * fraction - 1) +
                   v2 * 0.5f * (9 * squared - 10 * fraction) +
                   v3 * 0.5f * (-9 * squared + 8 * fraction + 1) +
                   v4 * 0.5f * (3 * squared - 2 * fraction);
        }

        /// <summary>
        /// Exponential of a pure quaternion: the input W is ignored, the vector part v of length θ
        /// maps to (sin θ/θ · v, cos θ). Example v = (π/2, 0, 0) gives (1, 0, 0, 0). When sin is
        /// tiny the vector is copied, since sin θ/θ tends to 1.
        /// </summary>
        public static Quaternion Exponential(Quaternion value)
        {
            Quaternion result = new Quaternion();
            float norm = (float)Math.Sqrt(value.X * value.X + value.Y * value.Y + value.Z * value.Z);
            float s = (float)Math.Sin(norm);
            if (Math.Abs(s) >= float.Epsilon)
            {
                float coef = s / norm; // sin(X) / X
                result.X = coef * value.X;
                result.Y = coef * value.Y;
                result.Z = coef * value.Z;
            }
            else
                result = value;
            result.W = (float)Math.Cos(norm);
            
            return result;
        }
       
        /// <summary>
        /// Log of a unit quaternion: W = cos θ, the vector is scaled by θ/sin θ and W is zeroed.
        /// Example (1, 0, 0, 0) gives θ = π/2 and (π/2, 0, 0, 0), undoing the Exponential example.
        /// When |W| ≥ 1 the vector part is copied unchanged.
        /// </summary>
        public static Quaternion Logarithm(Quaternion value)
        {
            Quaternion result = new Quaternion();
            if (Math.Abs(value.W) < 1.0)
            {
                float angle = (float)Math.Acos(value.W);
                float sin = (float)Math.Sin(angle);
                if (Math.Abs(sin) >= float.Epsilon)
                {
                    float coef = angle / sin;
                    result.X = value.X * coef;
                    result.Y = value.Y * coef;
                    result.Z = value.Z * coef;
                }
                else
                    result = value;
            }
            else
                result = value;

            result.W = 0f;
            return result;
        }
        
        /// <summary>
        /// q and -q are the same rotation, so each neighbour is negated when it lies nearer the
        /// negation of the key before it; qD is tested against the possibly flipped qC. Result
        /// holds the inner control for qB, the inner control for qC, and the possibly flipped qC.
        /// </summary>
        public static Quaternion[] SquadSetup(Quaternion q1, Quaternion q2, Quaternion q3, Quaternion q4)
        {
            Quaternion qA = (q1 + q2).LengthSquared() < (q1 - q2).LengthSquared() ? -q1 : q1;
            Quaternion qB = q2;
            Quaternion qC = (q2 + q3).LengthSquared() < (q2 - q3).LengthSquared() ? -q3 : q3;
            Quaternion qD = (qC + q4).LengthSquared() < (qC - q4).LengthSquared() ? -q4 : q4;

            Quaternion qBInverse = Quaternion.Inverse(qB);
            Quaternion qCInverse = Quaternion.Inverse(qC);

            Quaternion[] result = new Quaternion[3];
            // Inner control point: s = q · exp(-(log(q⁻¹·next) + log(q⁻¹·prev)) / 4), which
            // smooths the tangent across the key.
            result[0] = qB * Exponential((Logarithm(qBInverse * qC) + Logarithm(qBInverse * qA)) * -.25f);
            result[1] = qC * Exponential((Logarithm(qCInverse * qD) + Logarithm(qCInverse * qB)) * -.25f);
            result[2] = qC;
            
            return result;
        }
        
        /// <summary>
        /// Interpolates from q2 to q3 as fraction goes from 0 to 1, with q1 and q4 as neighbours.
        /// The blend weight 2t(1-t) is 0 at both ends and 0.5 at the midpoint, so the ends land
        /// exactly on q2 and the flipped q3.
        /// </summary>
        static Quaternion Squad(Quaternion q1, Quaternion q2, 
                                Quaternion q3, Quaternion q4, 
                                float fraction) 
        {   
            Quaternion[] setups = SquadSetup(q1, q2, q3, q4);

            Quaternion squadP = Quaternion.Slerp(q2, setups[2], fraction);
            Quaternion squadQ = Quaternion.Slerp(setups[0], setups[1], fraction);
            return Quaternion.Slerp(squadP, squadQ, 2f * fraction * (1f - fraction));
        }
    }
}
