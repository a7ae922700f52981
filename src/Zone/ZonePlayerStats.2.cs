using Microsoft.Xna.Framework;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Zone
{
	//--------------------------------------------
	// Zone client player stats packet.
	//--------------------------------------------
	public class ZonePlayerStats : NetworkPacket
	{
		public int		playerId;				// unique player id
		public int		currentLevel;
		public int		currentClass;
		public int		medalBitmask;
		public int		score;
		public int		kills;
		public int		assists;
		public int		failures;
		public int		deaths;
		public int		missiles;
		public int		hits;
		public bool		won;
		public int		placing;

		public override void Pack(NetworkPacketWriter pw)
		{ 
			pw.Write((byte)playerId);
			pw.WritePackedInt(currentLevel);
			pw.WritePackedInt(currentClass);
			pw.WritePackedInt(medalBitmask);
			pw.WritePackedInt(score);
			pw.WritePackedInt(kills);
			pw.WritePackedInt(assists);
			pw.WritePackedInt(failures);
			pw.WritePackedInt(deaths);
			pw.WritePackedInt(missiles);
			pw.WritePackedInt(hits);
			pw.Write(won);
			pw.WritePackedInt(placing);
		}

		public override void Unpack(NetworkPacketReader pr)
		{ 
			playerId		= pr.ReadByte();
			currentLevel	= pr.ReadPackedInt();
			currentClass	= pr.ReadPackedInt();
			medalBitmask	= pr.ReadPackedInt();
			score			= pr.ReadPackedInt();
			kills			= pr.ReadPackedInt();
			assists			= pr.ReadPackedInt();
			failures		= pr.ReadPackedInt();
			deaths			= pr.ReadPackedInt();
			missiles		= pr.ReadPackedInt();
			hits			= pr.ReadPackedInt();
			won				= pr.ReadBoolean();
			placing			= pr.ReadPackedInt();
		}
	}
}
