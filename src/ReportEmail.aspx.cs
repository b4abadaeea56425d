/*
 * Web page class whose OnInit attaches Page_Load to the Load event before running the base
 * initialisation; Page_Load is empty, so the page adds no behaviour of its own.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

using CrystalDecisions;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports.Engine;

using Welririx.UI.Web;

namespace Welririx.Core.ReportViewer
{
    public class ReportEmail : Welririx.UI.Web.Controls.Page
    {

        private void Page_Load(object sender, System.EventArgs e)
        {
             
        }


        protected override void OnInit(EventArgs e)
        {
            //
            // Required for Designer support
            //
            InitializeComponent();
            base.OnInit(e);
        }

        /// <summary>
        /// Must run before base.OnInit, as OnInit does, so the handler is in place.
        /// </summary>
        private void InitializeComponent()
        {    
            this.Load += new EventHandler(this.Page_Load);
        }



    }
    }
