/*
 * One host's data as strings, with OrderIndex keeping its position; each new instance gets a fresh
 * GUID as Id.
 */
using System;

namespace WakeOnLan.Tool.Model;

public class Host
{
	public string Id { get; set; } = Guid.NewGuid().ToString();
	public string IpAddress { get; set; } = "";
	public string Hostname { get; set; } = "";
	public string MacAddress { get; set; } = "";
	public string Domain { get; set; } = "";
	public string Status { get; set; } = "";
	public string Comment { get; set; } = "";
	public int OrderIndex { get; set; }
}
