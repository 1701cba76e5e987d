/*
 * Dialog that turns a comma-separated list of names into a chain of new tag records, each linked
 * to the next, with colours graded between two picked colours. OK fills NewTags for the caller and
 * closes with DialogResult.OK.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CyteNo.UserControls;
using CyteNo.Codes;
using App;

namespace CyteNo {
    public sealed partial class AddTagChain : BasicDialog {
	    internal List<Tuple<TagRecord,int>> NewTags=new List<Tuple<TagRecord,int>>();
	    internal long Maxid;
	    public AddTagChain() {
		    InitializeComponent();
	    }
	    protected override void OK() {
		    var newtagnames = enterTagsTextBox.Text.Split(',');
		    for(var i=0;i<newtagnames.Count();i++) {
			    TagRecord re=new TagRecord ();
				// Ids and indexes continue from Maxid: with Maxid 10, three names get 11, 12 and
				// 13.
				re.index=re .id =Maxid +i +1;
			    re .title =newtagnames[i].Trim();
			    if(i<newtagnames.Count ()-1) {
				    re .nexttagid =re .id +1;
				    re .autotagonevent =false;
				    // Integer steps divide by the name count. With three names and blue going from
				    // 0 to 210, the first two tags get 0 and 70, and the last tag takes 210 from
				    // the else branch.
				    re .colorb =Convert.ToByte (colorButton1.BackColor.B+ i*(colorButton2.BackColor.B-colorButton1.BackColor.B)/newtagnames .Count ());
				    re .colorr =Convert.ToByte (colorButton1.BackColor.R+ i*(colorButton2.BackColor.R-colorButton1.BackColor.R)/newtagnames .Count ());
				    re .colorg =Convert .ToByte (colorButton1.BackColor .G +i *(colorButton2 .BackColor .G -colorButton1 .BackColor.G )/newtagnames .Count ());
			    }else{
			    re .colorb =colorButton2.BackColor .B ;
			    re .colorg =colorButton2 .BackColor .G ;
			    re .colorr =colorButton2 .BackColor .R ;
			    }
			    NewTags .Add (new Tuple<TagRecord ,int >(re ,0));
		    }
		    DialogResult=DialogResult .OK ;
		    Close();
	    }
	    private void EnterTagsTextBox_TextChanged(object sender,EventArgs e) {
		    okButton .Enabled=enterTagsTextBox .Text .Length >0;
	    }
	    private void Form_HelpRequested(object sender,HelpEventArgs e) {
		    e .Handled =true;
            Help.ShowHelp(this, UiStrings .Help , HelpNavigator.Topic, DOC.TagsTiming );
	    }
    }
}
