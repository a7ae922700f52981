////////////////////////////////////////////////////////////////////////////////
// Lotus

using System.Collections.Generic;
using TelnoVel.Lotus.Network;

namespace TelnoVel.Lotus.Zone
{

#region ZoneClientVibratePacket
/// <summary>
/// Unpack must read the fields in the order Pack writes them, using the reader that matches each
/// writer (ReadSingle for Write(float) here, ReadPackedInt for WritePackedInt below); a mismatch
/// moves every later value in the stream onto the wrong bytes.
/// </summary>
public class ZoneClientVibratePacket : ZoneClientPacket
{
	public float	time;
	public float	left;
	public float	right;

	/// <summary>
	/// Uses neither the client argument nor any client state: the three received values go straight
	/// to GameMain.Instance.Vibrate.Play in the order time, left, right.
	/// </summary>
	public override void Execute(ZoneClient client)
	{
		GameMain.Instance.Vibrate.Play(time, left, right);
	}

	public override void Pack(NetworkPacketWriter pw)
	{
		pw.Write(time);
		pw.Write(left);
		pw.Write(right);
	}

	public override void Unpack(NetworkPacketReader pr)
	{
		time	= pr.ReadSingle();
		left	= pr.ReadSingle();
		right	= pr.ReadSingle();
	}
}
#endregion

#region ZoneClientUpdateVisiblePacket
public class ZoneClientUpdateVisiblePacket : ZoneClientPacket
{
	public int			entityId;
	public bool			visible;
	public bool			stealth;

	public override void Execute(ZoneClient client)
	{
		// Both flags are forwarded as received, so one packet sets visibility and stealth together
		// for the same entity.
		client.ProcessUpdateVisible(entityId, visible, stealth);
	}

	public override void Pack(NetworkPacketWriter pw)
	{
		// entityId uses the packed form and the flags use plain booleans; Unpack reads the three
		// back in this same order.
		pw.WritePackedInt(entityId);
		pw.Write(visible);
		pw.Write(stealth);
	}

	public override void Unpack(NetworkPacketReader pr)
	{
		entityId = pr.ReadPackedInt();
		visible = pr.ReadBoolean();
		stealth = pr.ReadBoolean();
	}
}
#endregion

#region ZoneClientUpdateHardPointDefaultTargetsPacket
public class ZoneClientUpdateHardPointDefaultTargetsPacket : ZoneClientPacket
{
	public int			entityId;
	public List<int>	hpDefaultTargets = new List<int>();

	public override void Execute(ZoneClient client)
	{
		// Hands over the packet's own list object, not a copy, so anything
		// ProcessUpdateHardPointDefaultTargets keeps refers to this list.
		client.ProcessUpdateHardPointDefaultTargets(entityId, hpDefaultTargets);
	}

	public override void Pack(NetworkPacketWriter pw)
	{
		pw.WritePackedInt(entityId);
		pw.WriteIntList(hpDefaultTargets);
	}

	public override void Unpack(NetworkPacketReader pr)
	{
		entityId = pr.ReadPackedInt();
		// Replaces the initial empty list with the one ReadIntList returns rather than filling it.
		hpDefaultTargets = pr.ReadIntList();
	}
}
#endregion

#region ZoneClientUpdateStatePacket
public class ZoneClientUpdateStatePacket : ZoneClientPacket
{
	public ZoneState state;

	public override void Execute(ZoneClient client)
	{
		client.ProcessUpdateState(state);
	}

	public override void Pack(NetworkPacketWriter pw)
	{
		// ZoneState goes out as its underlying int through Write(int) and comes back through
		// ReadInt32, not the packed form used for ids, so both ends must number ZoneState alike.
		pw.Write((int)state);
	}

	public override void Unpack(NetworkPacketReader pr)
	{
		state = (ZoneState)pr.ReadInt32();
	}
}
#endregion

#region ZoneClientPlayerStatsPacket
public class ZoneClientPlayerStatsPacket : ZoneClientPacket
{
	public ZonePlayerStats stats;

	public override void Execute(ZoneClient client)
	{
		client.ProcessPlayerStats(stats);
	}

	public override void Pack(NetworkPacketWriter pw)
	{
		pw.WritePacket(stats);
	}

	public override void Unpack(NetworkPacketReader pr)
	{
		// ReadPacket's result is cast to ZonePlayerStats; if the sender nested a packet of another
		// type, this cast throws InvalidCastException.
		stats = (ZonePlayerStats) pr.ReadPacket();
	}
}
#endregion

#region ZoneClientLogMessagePacket
public class ZoneClientLogMessagePacket : ZoneClientPacket
{
	public string	message;
	public string	param;
	public int		entityId;

	public override void Execute(ZoneClient client)
	{
		client.ProcessLogMessage(message, param, entityId);
	}

	public override void Pack(NetworkPacketWriter pw)
	{
		// The two strings come before entityId in the stream, and Unpack reads them back in the
		// same order.
		pw.Write(message);
		pw.Write(param);
		pw.WritePackedInt(entityId);
	}

	public override void Unpack(NetworkPacketReader pr)
	{
		message = pr.ReadString();
		param = pr.ReadString();
		entityId = pr.ReadPackedInt();
	}
}
#endregion

#region ZoneClientShowTimerPacket
public class ZoneClientShowTimerPacket : ZoneClientPacket
{
	public string	format;
	public float	seconds;

	public override void Execute(ZoneClient client)
	{
		client.ProcessShowTimer(format, seconds);
	}

	public override void Pack(NetworkPacketWriter pw)
	{
		pw.Write(format);
		pw.Write(seconds);
	}

	public override void Unpack(NetworkPacketReader pr)
	{
		format	= pr.ReadString();
		seconds	= pr.ReadSingle();
	}
}
#endregion

#region ZoneClientShowProgressPacket
public class ZoneClientShowProgressPacket : ZoneClientPacket
{
	public string	format;
	public int		remaining;
	public int		total;

	public override void Execute(ZoneClient client)
	{
		client.ProcessShowProgress(format, remaining, total);
	}

	public override void Pack(NetworkPacketWriter pw)
	{
		pw.Write(format);
		pw.WritePackedInt(remaining);
		pw.WritePackedInt(total);
	}

	public override void Unpack(NetworkPacketReader pr)
	{
		format = pr.ReadString();
		remaining = pr.ReadPackedInt();
		total = pr.ReadPackedInt();
	}
}
#endregion

}

////////////////////////////////////////////////////////////////////////////////
// End of File
