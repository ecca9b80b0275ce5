/*
 * Holds a sheet's ID, one-based database index and registered XML.
 */
using System;
using System.Xml;

public class Node
{
    public Int32 id { get; set; }       //シートID
    public Int32 index { get; set; }    //DB内でのシートIndex(1スタート)
    public XmlNode targetNode { get; set; }    //シート登録内容
}
