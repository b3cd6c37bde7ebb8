using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.XPath;
using Xml;
using UnityEngine;

/// <summary>
/// Parses the Genesis XML and shows a chapter header with a scroll view reset.
/// </summary>
public class BibleController : MonoBehaviour {

	public static BibleController instance;
	public UILabel BibleChapter;
	public UILabel BibleTextContent;

	private string bibleTextContent;

	private string bookName;
	private BibleBookInfo bbi;

	
	//Uiscrollview controls & widget controls
	public UIScrollView bibleSmallScrollView;
	public GameObject scrollBarCreationSpot;
	
	public UIWidget scrollbarForeground;
	public UIWidget scrollbarBackground;
	public UIScrollBar scrollbar;


	[SerializeField] TextAsset xmlGenesis;
	
	void Start(){
	
		// Parsing runs before instance is set, so instance stays unset until parsing finishes.
		ParseXMLAndBuildChapter( xmlGenesis );


		
		//keep a static reference to this class so it can be easily referenced
		instance = this;
		
	
	}
	


	
	private string chapterContent = "";
	private string chapterNumber = "0";
	
	/// <summary>
	/// Starts at chapter 12; next and previous step by one with no range limit.
	/// </summary>
	private int currentChapter = 12;
	
	public void showNextChapter(){
		currentChapter+=1;
		updateView();
	}
	public void showPreviousChapter(){
		currentChapter-=1;
		updateView();
	}
	public void Genesis12(){
		this.currentChapter = 12;
		updateView();
	}
	public void Genesis13(){
		this.currentChapter = 13;
		updateView();
	}
	public void Genesis14(){
		this.currentChapter = 14;
		updateView();
	}
	public void Genesis15(){
		this.currentChapter = 15;
		updateView();
	}
	public void Genesis16(){
		this.currentChapter = 16;
		updateView();
	}
	public void Genesis19(){
		this.currentChapter = 19;
		updateView();
	}
	public void Genesis22(){
		this.currentChapter = 22;
		updateView();
	}
	
	
	//This is the basic update view.    
	public void updateView(){

		PersistentMenuController.instance.ShowBible();

		// Only the header shows the chapter; it is always prefixed "Genesis".
		BibleChapter.text = "Genesis " + this.currentChapter.ToString();
		
		var bookChapterContent = "";
		
		BibleTextContent.text = bookChapterContent;

		//this makes the scroll bar reset // more elaborate version
		bibleSmallScrollView.UpdateScrollbars(true);
		// Zero puts the scroll at the top of the new chapter.
		bibleSmallScrollView.verticalScrollBar.value = 0f;
		

		//moves the destination where the scrollbar is created to prevent scrollbar from "jumping" when there 
		//"should" be no content to scroll.
		
		NGUITools.MarkParentAsChanged(this.scrollBarCreationSpot);
		this.bibleSmallScrollView.currentMomentum = new Vector3( 0f , -0.01f , 0f );
		
	}
	
	
	private void ParseXMLAndBuildChapter( TextAsset link ){
		
		XMLNode xml = XMLNodeHandler.convert( link.text );
		
		//get all the items
		List<XMLNode> items = xml.GetNodesOfType("item");

		foreach( XMLNode item in items ){
			
			//grab a ready-to-store version of the pertinent information
			string bookName = item.GetTextNode("bookname");
			
			
			//check to see if this is a new book
			if( this.bookName != bookName ){
				//set the bookName
				this.bookName = bookName;
				//create a new BibleBookInfo
				bbi = new BibleBookInfo( this.bookName );
			}
			
			//check if we are past the chapter content
			if( this.chapterNumber != item.GetTextNode("chapter")  ){
				//store this Chapter's text content
				bbi.AddDictionaryEntry( this.chapterNumber, this.chapterContent );
				//grab the new chapter number
				this.chapterNumber = item.GetTextNode("chapter");
				//RESET chapterContent for new chapter
				this.chapterContent = "";
			}else{
				this.chapterContent += item.GetTextNode("text");
			}

		}

		//needed to make sure that the LAST chapter is correctly added
		bbi.AddDictionaryEntry( chapterNumber, chapterContent );
		
	}
	
	void Update(){
		
	}
}
