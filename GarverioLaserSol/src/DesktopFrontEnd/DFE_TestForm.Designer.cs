using System.Drawing;
using System.Windows.Forms;

namespace Garverio.LaserSol.DesktopFrontEnd
{
    partial class DFE_TestForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            label1 = new System.Windows.Forms.Label();
            txtTestCount1 = new System.Windows.Forms.TextBox();
            txtWaiterName1 = new System.Windows.Forms.TextBox();
            label2 = new System.Windows.Forms.Label();
            txtMaxOrdersCount1 = new System.Windows.Forms.TextBox();
            label3 = new System.Windows.Forms.Label();
            btnStartTest = new System.Windows.Forms.Button();
            txtDeviceSNR1 = new System.Windows.Forms.TextBox();
            label4 = new System.Windows.Forms.Label();
            txtDeviceSNR2 = new System.Windows.Forms.TextBox();
            label5 = new System.Windows.Forms.Label();
            txtMaxOrdersCount2 = new System.Windows.Forms.TextBox();
            label6 = new System.Windows.Forms.Label();
            txtWaiterName2 = new System.Windows.Forms.TextBox();
            label7 = new System.Windows.Forms.Label();
            txtTestCount2 = new System.Windows.Forms.TextBox();
            label8 = new System.Windows.Forms.Label();
            txtWaitTest = new System.Windows.Forms.TextBox();
            label9 = new System.Windows.Forms.Label();
            chkPrint = new System.Windows.Forms.CheckBox();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(145, 14);
            label1.Name = "label1";
            label1.Size = new Size(67, 13);
            label1.TabIndex = 0;
            label1.Text = "Numero test ";
            // 
            // txtTestCount1
            // 
            txtTestCount1.Location = new Point(148, 30);
            txtTestCount1.Name = "txtTestCount1";
            txtTestCount1.Size = new Size(107, 20);
            txtTestCount1.TabIndex = 1;
            txtTestCount1.Text = "10";
            // 
            // txtWaiterName1
            // 
            txtWaiterName1.Location = new Point(12, 30);
            txtWaiterName1.Name = "txtWaiterName1";
            txtWaiterName1.Size = new Size(107, 20);
            txtWaiterName1.TabIndex = 3;
            txtWaiterName1.Text = "TEST1";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new Point(9, 14);
            label2.Name = "label2";
            label2.Size = new Size(83, 13);
            label2.TabIndex = 2;
            label2.Text = "Cameriere test 1";
            // 
            // txtMaxOrdersCount1
            // 
            txtMaxOrdersCount1.Location = new Point(148, 69);
            txtMaxOrdersCount1.Name = "txtMaxOrdersCount1";
            txtMaxOrdersCount1.Size = new Size(107, 20);
            txtMaxOrdersCount1.TabIndex = 5;
            txtMaxOrdersCount1.Text = "10";
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new Point(145, 53);
            label3.Name = "label3";
            label3.Size = new Size(100, 13);
            label3.TabIndex = 4;
            label3.Text = "Max num. comande";
            // 
            // btnStartTest
            // 
            btnStartTest.Location = new Point(12, 241);
            btnStartTest.Name = "btnStartTest";
            btnStartTest.Size = new Size(243, 42);
            btnStartTest.TabIndex = 6;
            btnStartTest.Text = "Start";
            btnStartTest.UseVisualStyleBackColor = true;
            btnStartTest.Click += btnStartTest_Click;
            // 
            // txtDeviceSNR1
            // 
            txtDeviceSNR1.Location = new Point(12, 69);
            txtDeviceSNR1.Name = "txtDeviceSNR1";
            txtDeviceSNR1.Size = new Size(107, 20);
            txtDeviceSNR1.TabIndex = 8;
            txtDeviceSNR1.Text = "88888";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new Point(9, 53);
            label4.Name = "label4";
            label4.Size = new Size(87, 13);
            label4.TabIndex = 7;
            label4.Text = "Dispositivo test 1";
            // 
            // txtDeviceSNR2
            // 
            txtDeviceSNR2.Location = new Point(12, 164);
            txtDeviceSNR2.Name = "txtDeviceSNR2";
            txtDeviceSNR2.Size = new Size(107, 20);
            txtDeviceSNR2.TabIndex = 16;
            txtDeviceSNR2.Text = "99999";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new Point(9, 148);
            label5.Name = "label5";
            label5.Size = new Size(87, 13);
            label5.TabIndex = 15;
            label5.Text = "Dispositivo test 2";
            // 
            // txtMaxOrdersCount2
            // 
            txtMaxOrdersCount2.Location = new Point(148, 164);
            txtMaxOrdersCount2.Name = "txtMaxOrdersCount2";
            txtMaxOrdersCount2.Size = new Size(107, 20);
            txtMaxOrdersCount2.TabIndex = 14;
            txtMaxOrdersCount2.Text = "10";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new Point(145, 148);
            label6.Name = "label6";
            label6.Size = new Size(100, 13);
            label6.TabIndex = 13;
            label6.Text = "Max num. comande";
            // 
            // txtWaiterName2
            // 
            txtWaiterName2.Location = new Point(12, 125);
            txtWaiterName2.Name = "txtWaiterName2";
            txtWaiterName2.Size = new Size(107, 20);
            txtWaiterName2.TabIndex = 12;
            txtWaiterName2.Text = "TEST2";
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new Point(9, 109);
            label7.Name = "label7";
            label7.Size = new Size(83, 13);
            label7.TabIndex = 11;
            label7.Text = "Cameriere test 2";
            // 
            // txtTestCount2
            // 
            txtTestCount2.Location = new Point(148, 125);
            txtTestCount2.Name = "txtTestCount2";
            txtTestCount2.Size = new Size(107, 20);
            txtTestCount2.TabIndex = 10;
            txtTestCount2.Text = "10";
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new Point(145, 109);
            label8.Name = "label8";
            label8.Size = new Size(64, 13);
            label8.TabIndex = 9;
            label8.Text = "Numero test";
            // 
            // txtWaitTest
            // 
            txtWaitTest.Location = new Point(12, 215);
            txtWaitTest.Name = "txtWaitTest";
            txtWaitTest.Size = new Size(107, 20);
            txtWaitTest.TabIndex = 18;
            txtWaitTest.Text = "5";
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new Point(9, 199);
            label9.Name = "label9";
            label9.Size = new Size(123, 13);
            label9.TabIndex = 17;
            label9.Text = "Attesa (secondi tra i test)";
            // 
            // chkPrint
            // 
            chkPrint.AutoSize = true;
            chkPrint.Location = new Point(148, 215);
            chkPrint.Name = "chkPrint";
            chkPrint.Size = new Size(62, 17);
            chkPrint.TabIndex = 19;
            chkPrint.Text = "Stampa";
            chkPrint.UseVisualStyleBackColor = true;
            // 
            // DFE_TestForm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(269, 295);
            Controls.Add(chkPrint);
            Controls.Add(txtWaitTest);
            Controls.Add(label9);
            Controls.Add(txtDeviceSNR2);
            Controls.Add(label5);
            Controls.Add(txtMaxOrdersCount2);
            Controls.Add(label6);
            Controls.Add(txtWaiterName2);
            Controls.Add(label7);
            Controls.Add(txtTestCount2);
            Controls.Add(label8);
            Controls.Add(txtDeviceSNR1);
            Controls.Add(label4);
            Controls.Add(btnStartTest);
            Controls.Add(txtMaxOrdersCount1);
            Controls.Add(label3);
            Controls.Add(txtWaiterName1);
            Controls.Add(label2);
            Controls.Add(txtTestCount1);
            Controls.Add(label1);
            Name = "DFE_TestForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "DFE_TestForm";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtTestCount1;
        private System.Windows.Forms.TextBox txtWaiterName1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtMaxOrdersCount1;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Button btnStartTest;
        private System.Windows.Forms.TextBox txtDeviceSNR1;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtDeviceSNR2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtMaxOrdersCount2;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtWaiterName2;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.TextBox txtTestCount2;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox txtWaitTest;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.CheckBox chkPrint;
    }
}
