/*
 * Serialisable data for a branching question sequence and its XML round trip. ThemeMachine writes
 * a Data node holding one start node and one qstn node per question. Each question writes its
 * choices as child choice nodes, and FromXML reads the same layout back. Text attributes have
 * apostrophes swapped for ^^ on write and back on read, and enums are stored as their integer
 * values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace EvleNex
{
	[System.Serializable]
	public class ThemeMachine
	{
		/// <summary>
		/// Serialised apart from the questions list, as the single start node.
		/// </summary>
		public ThemeMachineQuestion startQuestion;
		
		[SerializeField]
		public List< ThemeMachineQuestion > questions = new List< ThemeMachineQuestion >();
		
		
		//------------------------------
		public XMLNode ToXML()
		{
			XMLNode baseNode = new XMLNode( "Data" );
			
			baseNode.AddNode( startQuestion.ToXML( true ) );
			
			foreach( ThemeMachineQuestion question in questions )
			{
				baseNode.AddNode( question.ToXML( false ) );
			}
			
			return baseNode;
		}
		
		//------------------------------
		public void FromXML( XMLNode node )
		{
			// Expects node to contain the Data element that ToXML produces as its root.
			XMLNode baseNode = node.GetFirstNodeOfType( "Data" );

			startQuestion = new ThemeMachineQuestion();
			startQuestion.FromXML( baseNode.GetFirstNodeOfType( "start" ) );
			
			List< XMLNode > questionNodes = baseNode.GetNodesOfType( "qstn" );
			
			foreach ( XMLNode questionNode in questionNodes )
			{
				ThemeMachineQuestion newQuestion = new ThemeMachineQuestion();
				newQuestion.FromXML( questionNode );
				// Questions are appended to whatever the list already holds.
				questions.Add( newQuestion );
			}
		}
		
	}

	
	[System.Serializable]
	public class ThemeMachineQuestion
	{
		public int id;
		public string text				= string.Empty;
		/// <summary>
		/// Also the fallback when the next attribute is missing on read.
		/// </summary>
		public int nextQuestionId		= - 1;
		
		public QuestionType questionType;
		public RewardType rewardType;
		public int rewardRpOrAetherAmount;
		
		[SerializeField]
		public List< ThemeMachineChoice > choices = new List< ThemeMachineChoice >();
		
		public string rewardItemKey		= string.Empty;
		
		
		//------------------------------
		public XMLNode ToXML( bool isStart = false )
		{
			XMLNode baseNode = new XMLNode( isStart ? "start" : "qstn" );

			baseNode.SetAttribute( "id", id.ToString() );
			// Apostrophes become ^^ so FromXML can restore them.
			baseNode.SetAttribute( "text", text.Replace( "'", "^^" ) );
			baseNode.SetAttribute( "qType", ((int)questionType).ToString() );
			baseNode.SetAttribute( "next", nextQuestionId.ToString() );
			
			baseNode.SetAttribute( "rType", ((int)rewardType).ToString() );
			baseNode.SetAttribute( "rAmount", rewardRpOrAetherAmount.ToString() );
			baseNode.SetAttribute( "rItem", rewardItemKey );
			
			foreach( ThemeMachineChoice choice in choices )
			{
				baseNode.AddNode( choice.ToXML() );
			}
			
			return baseNode;
		}
		//------------------------------
		public void FromXML( XMLNode node )
		{
			// GetInteger yields no value for an absent attribute, so each field falls back: id and
			// next to -1, and the enum types and reward amount to 0, which are Normal and None.
			id 						= node.GetInteger( "id" ) ?? -1;
			text 					= node.GetAttribute( "text" ).Replace( "^^", "'" );
			questionType 			= (QuestionType)( node.GetInteger( "qType" ) ?? 0 );
			nextQuestionId			= node.GetInteger( "next" ) ?? -1;
			
			rewardType				= (RewardType)( node.GetInteger( "rType" ) ?? 0 );
			rewardRpOrAetherAmount	= node.GetInteger( "rAmount" ) ?? 0;
			rewardItemKey			= node.GetAttribute( "rItem" );
			
			List< XMLNode > choicesNodes = node.GetNodesOfType( "choice" );
			
			foreach( XMLNode choiceNode in choicesNodes )
			{
				ThemeMachineChoice choice = new ThemeMachineChoice();
				choice.FromXML( choiceNode );
				
				choices.Add( choice );
			}
		}
		
		//-----------------------------
		public enum QuestionType
		{
			Normal = 0,
			Feedback = 1,
			DeadEnd = 2,
			MachineEnd = 3
		}
		
		public enum RewardType
		{
			None = 0,
			RP = 1,
			Aether = 2,
			Item = 3
		}
	}

	
	[System.Serializable]
	public class ThemeMachineChoice
	{
		public string text = string.Empty;
		/// <summary>
		/// Same -1 default as a question's next id, kept when the attribute is absent on read.
		/// </summary>
		public int nextQuestionId = -1;
	
		//------------------------------
		public XMLNode ToXML()
		{
			XMLNode choiceNode = new XMLNode( "choice" );
			choiceNode.SetAttribute( "text", text.Replace( "'", "^^" ) );
			choiceNode.SetAttribute( "next", nextQuestionId.ToString() );
			
			return choiceNode;
		}
		
		//------------------------------
		public void FromXML( XMLNode choiceNode )
		{
			this.text = choiceNode.GetAttribute( "text" ).Replace( "^^", "'" );
			this.nextQuestionId = choiceNode.GetInteger( "next" ) ?? -1;
		}
	}
	
	
	[System.Serializable]
	public class ThemeMachineAsset : ScriptableObject
	{
		public ThemeMachine themeMachine;
		
		public void OnEnable()
		{
			// Gives a newly created or loaded asset an empty machine, so themeMachine is set once
			// the asset is enabled.
			if ( themeMachine == null )
				themeMachine = new ThemeMachine();
		}
	}
}
