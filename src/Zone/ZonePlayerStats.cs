/*
 * Holds one player's scenario outcome and combat counters, and carries them over the network as a
 * packet. Pack writes the stored fields in a fixed order and Unpack reads them back in that same
 * order, so the two lists must stay in step. Only raw counters and sums travel. The read-only
 * properties rebuild totals, averages and whole-number percentages from them on whichever side
 * holds the object. Most percentages fall back to 100 when their denominator is zero.
 */
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Zone
{
    public class ZonePlayerStats : NetworkPacket
    {
        /// <summary>
        /// Travels as its underlying integer, so reordering or inserting members changes how values
        /// already being sent are read.
        /// </summary>
        public enum ScenarioResult
        {
            Incomplete,
            Success,
            Failure
        }

        public ScenarioResult scenarioResult;
        public string scenarioResultText = string.Empty;
        public float scenarioTimeToComplete;
        public int playerDeaths;
        public int enemyShipsAiDestroyed;
        public int enemyShipsAiAssists;
        public int enemyShipsHumanDestroyed;
        public int enemyShipsHumanAssists;
        public int enemyHardpointsDestroyed;
        public float laserDamage;
        public float possibleLaserDamage;
        public int missilesHit;
        public int missilesLaunched;
        public float missilesFlightTime; // total flight time -- can be divided by total hits for average
        public int survivingFriendlyShips;
        public int possibleSurvivingFriendlyShips;
        public float damageToShields;
        public float damageToHull;
        public float damageToHardpoints;
        public int incomingMissilesHit;
        public int incomingMissilesLaunched;
        public int incomingMissilesDecoyed;
        public int decoysLaunched;
        public int decoysSuccessful;

        // helper properties to access and calculate results
        public int enemyShipsTotalDestroyed { get { return (enemyShipsAiDestroyed + enemyShipsHumanDestroyed); } }
        public int enemyShipsTotalAssists { get { return (enemyShipsAiAssists + enemyShipsHumanAssists); } }
        /// <summary>
        /// The product is truncated toward zero by the int cast, so 30 damage out of 120 possible
        /// gives 25. With no possible damage recorded, the result is 100 rather than a division by
        /// zero.
        /// </summary>
        public int laserEffectivenessPercent
        {
            get
            {
                if (possibleLaserDamage > 0)
                {
                    return (int)((100.0f * laserDamage) / possibleLaserDamage);
                }
                else
                {
                    return 100;
                }
            }
        }
        /// <summary>
        /// Integer division drops the fraction, so 2 hits from 3 launches gives 66. With nothing
        /// launched, the result is 100.
        /// </summary>
        public int missilesHitPercent
        {
            get
            {
                if (missilesLaunched > 0)
                {
                    return (100 * missilesHit) / missilesLaunched;
                }
                else
                {
                    return 100;
                }
            }
        }
        /// <summary>
        /// Splits the summed flight time over the hits, so 12 seconds over 4 hits gives 3. With no
        /// hits it returns 0, unlike the percentage properties, which return 100.
        /// </summary>
        public float missilesAvgTimeToHit
        {
            get
            {
                if (missilesHit > 0)
                {
                    return missilesFlightTime / missilesHit;
                }
                else
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Uses integer division like the other counter percentages, so 5 of 8 surviving gives 62.
        /// With no possible survivors, the result is 100.
        /// </summary>
        public int survivingFriendlyShipsPercent
        {
            get
            {
                if (possibleSurvivingFriendlyShips > 0)
                {
                    return (100 * survivingFriendlyShips) / possibleSurvivingFriendlyShips;
                }
                else
                {
                    return 100;
                }
            }
        }
        public int shieldEffectiveness
        {
            get
            {
                // This is calculated by the percent of damage that does not reach the players entity.
                float totalEntityDamage = damageToShields + damageToHull + damageToHardpoints;
                // With 60 to shields, 30 to hull and 10 to hardpoints, the total is 100, so the
                // result is 60. With no damage taken at all, the result is 100.
                if (totalEntityDamage > 0.0f)
                {
                    return (int)((100.0f * damageToShields) / totalEntityDamage);
                }
                else
                {
                    return 100;
                }
            }
        }
        /// <summary>
        /// Derived from the two incoming counters rather than stored or sent, so it always reflects
        /// the current values of both.
        /// </summary>
        public int incomingMissilesAvoided
        {
            get
            {
                return incomingMissilesLaunched - incomingMissilesHit;
            }
        }
        public int incomingMissilesAvoidedPercent
        {
            get
            {
                // With 10 incoming launched and 3 hitting, 7 were avoided, giving 70. With none
                // launched, the result is 100.
                if (incomingMissilesLaunched > 0)
                {
                    return (100 * incomingMissilesAvoided) / incomingMissilesLaunched;
                }
                else
                {
                    return 100;
                }
            }
        }
        public int decoysSuccessfulPercent
        {
            get
            {
                // With 4 decoys launched and 1 successful, the result is 25. With none launched,
                // the result is 100.
                if (decoysLaunched > 0)
                {
                    return (100 * decoysSuccessful) / decoysLaunched;
                }
                else
                {
                    return 100;
                }
            }
        }

        /// <summary>
        /// Integer counters go through the packed-int writer and floats and the text go through
        /// plain Write. Adding a field here needs the matching read at the same position in Unpack.
        /// </summary>
        public override void Pack(NetworkPacketWriter pw)
        {
            pw.WritePackedInt((int)scenarioResult);
            pw.Write(scenarioResultText);
            pw.Write(scenarioTimeToComplete);
            pw.WritePackedInt(playerDeaths);
            pw.WritePackedInt(enemyShipsAiDestroyed);
            pw.WritePackedInt(enemyShipsAiAssists);
            pw.WritePackedInt(enemyShipsHumanDestroyed);
            pw.WritePackedInt(enemyShipsHumanAssists);
            pw.WritePackedInt(enemyHardpointsDestroyed);
            pw.Write(laserDamage);
            pw.Write(possibleLaserDamage);
            pw.WritePackedInt(missilesHit);
            pw.WritePackedInt(missilesLaunched);
            pw.Write(missilesFlightTime);
            pw.WritePackedInt(survivingFriendlyShips);
            pw.WritePackedInt(possibleSurvivingFriendlyShips);
            pw.Write(damageToShields);
            pw.Write(damageToHull);
            pw.Write(damageToHardpoints);
            pw.WritePackedInt(incomingMissilesHit);
            pw.WritePackedInt(incomingMissilesLaunched);
            pw.WritePackedInt(incomingMissilesDecoyed);
            pw.WritePackedInt(decoysLaunched);
            pw.WritePackedInt(decoysSuccessful);
        }

        /// <summary>
        /// Each read mirrors the writer call at the same position in Pack, with packed ints for
        /// counters and singles for floats. A mismatch shifts every later field.
        /// </summary>
        public override void Unpack(NetworkPacketReader pr)
        {
            scenarioResult = (ScenarioResult)pr.ReadPackedInt();
            scenarioResultText = pr.ReadString();
            scenarioTimeToComplete = pr.ReadSingle();
            playerDeaths = pr.ReadPackedInt();
            enemyShipsAiDestroyed = pr.ReadPackedInt();
            enemyShipsAiAssists = pr.ReadPackedInt();
            enemyShipsHumanDestroyed = pr.ReadPackedInt();
            enemyShipsHumanAssists = pr.ReadPackedInt();
            enemyHardpointsDestroyed = pr.ReadPackedInt();
            laserDamage = pr.ReadSingle();
            possibleLaserDamage = pr.ReadSingle();
            missilesHit = pr.ReadPackedInt();
            missilesLaunched = pr.ReadPackedInt();
            missilesFlightTime = pr.ReadSingle();
            survivingFriendlyShips = pr.ReadPackedInt();
            possibleSurvivingFriendlyShips = pr.ReadPackedInt();
            damageToShields = pr.ReadSingle();
            damageToHull = pr.ReadSingle();
            damageToHardpoints = pr.ReadSingle();
            incomingMissilesHit = pr.ReadPackedInt();
            incomingMissilesLaunched = pr.ReadPackedInt();
            incomingMissilesDecoyed = pr.ReadPackedInt();
            decoysLaunched = pr.ReadPackedInt();
            decoysSuccessful = pr.ReadPackedInt();
        }
    }
}
