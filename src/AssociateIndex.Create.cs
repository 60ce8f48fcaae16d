/*
 * Groups associate-index helpers: it splits ids into lists by the narrowest unsigned width that
 * holds them, and turns 16-bit mode lists into hex text and back. It also has a busy flag that
 * serialises callers, builds RCC content nodes from entries 1 to 3 of a mode list, and disposes
 * the held blocks.
 */
using System;
using System.Collections.Generic;
public partial class TORRORIO
{		
	 
	/* class AssociateIndex ------------------------------------------------------------------------ */		
	public sealed partial class AssociateIndex : IDisposable
	{

/* public static function ------------------------------------------------------------------------ */	

static List<TreeNode.ListNode> SplitIdsByWidth(List<Int64> LstId)
{
// Nodes come out in width order 8, 16, 32, then 64 bits, with empty widths left out and each list
// kept in input order. For example, ids 5, 300 and 70000 give a byte list [5], a UInt16 list [300]
// and a UInt32 list [70000].
List<TreeNode.ListNode> LstL=new List<TreeNode.ListNode>();
List<byte>   bucketUInt8=new List<byte>();
List<UInt16> bucketUInt16=new List<UInt16>();
List<UInt32> bucketUInt32=new List<UInt32>();
List<UInt64> bucketUInt64=new List<UInt64>();
foreach(Int64 i in LstId) {if(i<=0xff){bucketUInt8.Add((byte)i);}else if(i<=0xffff){bucketUInt16.Add((UInt16)i);}else if(i<=0xffffffff){bucketUInt32.Add((UInt32)i);}else{bucketUInt64.Add((UInt64)i);}}
if(bucketUInt8.Count>0){LstL.Add(new TreeNode.ListNode(){Payload=bucketUInt8});}
if(bucketUInt16.Count>0){LstL.Add(new TreeNode.ListNode(){Payload=bucketUInt16});}
if(bucketUInt32.Count>0){LstL.Add(new TreeNode.ListNode(){Payload=bucketUInt32});}
if(bucketUInt64.Count>0){LstL.Add(new TreeNode.ListNode(){Payload=bucketUInt64});}
return LstL;
}

public static string Utl_LstModeToStr(List<UInt16> LstMode)
{
string sMode=null;
// Each mode becomes four lowercase hex digits plus a space, so 0x1111 and 0x2A give "1111 002a"
// once the trailing space is trimmed.
foreach(UInt16 i in LstMode) {uint u=i;sMode+=Convert.ToString(u,16).PadLeft(4,'0')+" ";}
return sMode.TrimEnd(new char[]{' '});
}
public static List<UInt16> Utl_LstModeFromStr(string LstModeStr)
{
List<UInt16> LstMode=new List<UInt16>();
// This is the inverse of Utl_LstModeToStr: "1111 002a" gives 0x1111 and 0x2A.
string[] LstSmode=LstModeStr.Split(new char[]{' '});
foreach(string s in LstSmode) {LstMode.Add(Convert.ToUInt16(s,16));}
return LstMode;
}

/* private member ------------------------------------------------------------------------ */	
void SetBusy(){for(;;){lock(locker){if(!fBusy){fBusy=true;break;}}System.Threading.Thread.Sleep(10);}}
/// <summary>
/// SetBusy polls every 10 ms until it can claim the flag under locker, so each SetBusy needs a
/// matching ResetBusy or later callers keep waiting.
/// </summary>
void ResetBusy(){fBusy=false;}

/* public static function ------------------------------------------------------------------------ */	

public static TreeNode CreateContentRCC(string name,string note,List<UInt16> LstMode)
{
// LstMode needs at least four entries, and entry 0 is not read. Key2 gets a new key here, while
// the overload below takes Key2 and Label2 from its caller.
TreeNode c=new TreeNode(){text=name,Kind="RCC",Theme=note,Key2=TreeNode.GetKey(),Label2="0000000000000001"};
c.Child=new TreeNode(){Kind="C"};
c.Child=new TreeNode(){Kind="X",Data=new AttributeReader(new TreeNode(),LstMode[1]).ToByteArray()};
c.Child=new TreeNode(){Kind="P",Data=new AttributeReader(new TreeNode(),LstMode[2]).ToByteArray()};
c.Child=new TreeNode(){Kind="A",Data=new AttributeReader(new TreeNode(),LstMode[3]).ToByteArray()};
return c;
}
public static TreeNode CreateContentRCC(string name,string note,string key,string length,List<UInt16> LstMode)
{
TreeNode c=new TreeNode(){text=name,Kind="RCC",Theme=note,Key2=key,Label2=length};
c.Child=new TreeNode(){Kind="C"};
c.Child=new TreeNode(){Kind="X",Data=new AttributeReader(new TreeNode(),LstMode[1]).ToByteArray()};
c.Child=new TreeNode(){Kind="P",Data=new AttributeReader(new TreeNode(),LstMode[2]).ToByteArray()};
c.Child=new TreeNode(){Kind="A",Data=new AttributeReader(new TreeNode(),LstMode[3]).ToByteArray()};
return c;
}

/* dispose ------------------------------------------------------------------------ */

public void Dispose()
{
// Nulling Blocks makes a second Dispose do nothing.
if(Blocks!=null){Blocks.Dispose();Blocks=null;}
}
	}
	


	
}
