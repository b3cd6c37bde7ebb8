using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuestSystem
{
	/// <summary>
	/// Subclasses need a public parameterless constructor, because CreateFromXML builds them with
	/// Activator.CreateInstance.
	/// </summary>
	public abstract class QuestCondition
	{
		/// <summary>
		/// Конструктор по умолчанию.
		/// </summary>
		protected QuestCondition()
		{
		}
		
		public const string NodeName = "cond";
		
		/// <summary>
		/// Атрибут XML каждой ноды с условием, в котором содержится уникальный ключ.
		/// </summary>
		public const string KeyAttrName = "key";
		
		/// <summary>
		/// Атрибут XML, хранит имя класса, объект которого нужно создать для каждой ноды.
		/// </summary>
		const string TypeAttrName = "type";
		
		/// <summary>
		/// Нода XML, хранит текст для отображения в интерфейсе.
		/// </summary>
		const string TextNodeName = "text";

		/// <summary>
		/// Атрибут XML, хранит флаг того, было ли это условие уже выполнено.
		/// </summary>
		const string IsMetAttrName = "isMet";
		
		bool isMet;
		
		protected List<string> errors;
	
		public string key = String.Empty;

		public string text = String.Empty;
		
		public string script = String.Empty;

		/// <summary>
		/// Reset and the XML methods use the isMet field directly, so they bypass an overridden
		/// setter.
		/// </summary>
		public virtual bool IsMet {
			get { return isMet; }
			set { isMet = value; }
		}
		
		/// <summary>
		/// The base check is never met; subclasses supply the real test.
		/// </summary>
		public virtual bool Check()
		{
			return false;
		}
		
		public virtual void ProcessEvent(QuestEvent qe, QuestEventResult qer)
		{
		}
		
		public virtual void Reset()
		{
			isMet = false;
		}
		
		public virtual void FromXML(XMLNode node)
		{
			key = node.GetString(KeyAttrName);
			text = node.GetTextNode(TextNodeName);
		}
		
		public virtual XMLNode ToXML()
		{
			XMLNode node = new XMLNode(NodeName);
			node.SetAttribute(KeyAttrName, key);
			// The full type name lets CreateFromXML recreate the subclass. An unknown name makes
			// Type.GetType return null, and CreateInstance then throws.
			node.SetAttribute(TypeAttrName, GetType().FullName);
			node.AddTextNode(TextNodeName, text);
			return node;
		}
		
		public virtual void FromUserXML(XMLNode node)
		{
			// A missing isMet attribute counts as not met.
			isMet = node.GetBoolean(IsMetAttrName, false);
		}
		
		public virtual XMLNode ToUserXML()
		{
			// Progress keeps only key and isMet; text stays in the definition XML.
			XMLNode node = new XMLNode(NodeName);
			node.SetAttribute(KeyAttrName, key);
			node.SetAttribute(IsMetAttrName, isMet.ToString());
			return node;
		}
		
		public static QuestCondition CreateFromXML(XMLNode node)
		{
			Type t = Type.GetType(node.GetString(TypeAttrName));
			QuestCondition cond = (QuestCondition)Activator.CreateInstance(t);
			cond.FromXML(node);
			return cond;
		}
		
		public static QuestCondition CreateFromUserXML(XMLNode node)
		{
			Type t = Type.GetType(node.GetString(TypeAttrName));
			QuestCondition cond = (QuestCondition)Activator.CreateInstance(t);
			cond.FromUserXML(node);
			return cond;
		}
		
		public override string ToString()
		{
			return text;
		}
		
		public virtual string GetAppendText()
		{
			return string.Empty;
		}
		
		public bool IsValid	{
			get { return Errors.Count == 0; }
		}
		
		/// <summary>
		/// Created on first access, so IsValid never meets a null list.
		/// </summary>
		public virtual List<string> Errors {
			get {
				if (errors == null)
				{
					errors = new List<string>();
				}
				return errors;
			}
		}
	}

}
