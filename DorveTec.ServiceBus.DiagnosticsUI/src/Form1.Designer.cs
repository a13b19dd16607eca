namespace DorveTec.ServiceBus.DiagnosticsUI
{
    partial class Form1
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
            this.oneWaySuccessMessageButton = new System.Windows.Forms.Button();
            this.oneWayFailAlwaysMessageButton = new System.Windows.Forms.Button();
            this.deadLetterOnFirstAttemptButton = new System.Windows.Forms.Button();
            this.oneWayRetryThenFailMessageButton = new System.Windows.Forms.Button();
            this.oneWayRetryThenSucceedMessageButton = new System.Windows.Forms.Button();
            this.twoWaySuccessMessageSessionButton = new System.Windows.Forms.Button();
            this.twoWayAlwaysFailSessionButton = new System.Windows.Forms.Button();
            this.scatterGatherSuccessButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.oneWayRoutingSuccessMessageButton = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // oneWaySuccessMessageButton
            // 
            this.oneWaySuccessMessageButton.Location = new System.Drawing.Point(13, 22);
            this.oneWaySuccessMessageButton.Name = "oneWaySuccessMessageButton";
            this.oneWaySuccessMessageButton.Size = new System.Drawing.Size(278, 23);
            this.oneWaySuccessMessageButton.TabIndex = 0;
            this.oneWaySuccessMessageButton.Text = "One Way Success Message";
            this.oneWaySuccessMessageButton.UseVisualStyleBackColor = true;
            this.oneWaySuccessMessageButton.Click += new System.EventHandler(this.oneWaySuccessMessageButton_Click);
            // 
            // oneWayFailAlwaysMessageButton
            // 
            this.oneWayFailAlwaysMessageButton.Location = new System.Drawing.Point(13, 51);
            this.oneWayFailAlwaysMessageButton.Name = "oneWayFailAlwaysMessageButton";
            this.oneWayFailAlwaysMessageButton.Size = new System.Drawing.Size(278, 23);
            this.oneWayFailAlwaysMessageButton.TabIndex = 1;
            this.oneWayFailAlwaysMessageButton.Text = "One Way Fail Always Message";
            this.oneWayFailAlwaysMessageButton.UseVisualStyleBackColor = true;
            this.oneWayFailAlwaysMessageButton.Click += new System.EventHandler(this.oneWayFailAlwaysMessageButton_Click);
            // 
            // deadLetterOnFirstAttemptButton
            // 
            this.deadLetterOnFirstAttemptButton.Location = new System.Drawing.Point(13, 80);
            this.deadLetterOnFirstAttemptButton.Name = "deadLetterOnFirstAttemptButton";
            this.deadLetterOnFirstAttemptButton.Size = new System.Drawing.Size(278, 23);
            this.deadLetterOnFirstAttemptButton.TabIndex = 2;
            this.deadLetterOnFirstAttemptButton.Text = "Dead Letter on First Attempt";
            this.deadLetterOnFirstAttemptButton.UseVisualStyleBackColor = true;
            this.deadLetterOnFirstAttemptButton.Click += new System.EventHandler(this.deadLetterOnFirstAttemptButton_Click);
            // 
            // oneWayRetryThenFailMessageButton
            // 
            this.oneWayRetryThenFailMessageButton.Location = new System.Drawing.Point(13, 109);
            this.oneWayRetryThenFailMessageButton.Name = "oneWayRetryThenFailMessageButton";
            this.oneWayRetryThenFailMessageButton.Size = new System.Drawing.Size(278, 23);
            this.oneWayRetryThenFailMessageButton.TabIndex = 3;
            this.oneWayRetryThenFailMessageButton.Text = "One Way Retry Then Fail Message";
            this.oneWayRetryThenFailMessageButton.UseVisualStyleBackColor = true;
            this.oneWayRetryThenFailMessageButton.Click += new System.EventHandler(this.oneWayRetryThenFailMessageButton_Click);
            // 
            // oneWayRetryThenSucceedMessageButton
            // 
            this.oneWayRetryThenSucceedMessageButton.Location = new System.Drawing.Point(13, 138);
            this.oneWayRetryThenSucceedMessageButton.Name = "oneWayRetryThenSucceedMessageButton";
            this.oneWayRetryThenSucceedMessageButton.Size = new System.Drawing.Size(278, 23);
            this.oneWayRetryThenSucceedMessageButton.TabIndex = 4;
            this.oneWayRetryThenSucceedMessageButton.Text = "One Way Retry Then Succeed Message";
            this.oneWayRetryThenSucceedMessageButton.UseVisualStyleBackColor = true;
            this.oneWayRetryThenSucceedMessageButton.Click += new System.EventHandler(this.oneWayRetryThenSucceedMessageButton_Click);
            // 
            // twoWaySuccessMessageSessionButton
            // 
            this.twoWaySuccessMessageSessionButton.Location = new System.Drawing.Point(16, 28);
            this.twoWaySuccessMessageSessionButton.Name = "twoWaySuccessMessageSessionButton";
            this.twoWaySuccessMessageSessionButton.Size = new System.Drawing.Size(278, 23);
            this.twoWaySuccessMessageSessionButton.TabIndex = 5;
            this.twoWaySuccessMessageSessionButton.Text = "Two Way Success Message (Session)";
            this.twoWaySuccessMessageSessionButton.UseVisualStyleBackColor = true;
            this.twoWaySuccessMessageSessionButton.Click += new System.EventHandler(this.twoWaySuccessMessageButton_Click);
            // 
            // twoWayAlwaysFailSessionButton
            // 
            this.twoWayAlwaysFailSessionButton.Location = new System.Drawing.Point(16, 57);
            this.twoWayAlwaysFailSessionButton.Name = "twoWayAlwaysFailSessionButton";
            this.twoWayAlwaysFailSessionButton.Size = new System.Drawing.Size(278, 23);
            this.twoWayAlwaysFailSessionButton.TabIndex = 7;
            this.twoWayAlwaysFailSessionButton.Text = "Two Way always Fail (Session)";
            this.twoWayAlwaysFailSessionButton.UseVisualStyleBackColor = true;
            this.twoWayAlwaysFailSessionButton.Click += new System.EventHandler(this.twoWayAlwaysFailSessionButton_Click);
            // 
            // scatterGatherSuccessButton
            // 
            this.scatterGatherSuccessButton.Location = new System.Drawing.Point(6, 19);
            this.scatterGatherSuccessButton.Name = "scatterGatherSuccessButton";
            this.scatterGatherSuccessButton.Size = new System.Drawing.Size(278, 23);
            this.scatterGatherSuccessButton.TabIndex = 8;
            this.scatterGatherSuccessButton.Text = "Scatter Gather Success";
            this.scatterGatherSuccessButton.UseVisualStyleBackColor = true;
            this.scatterGatherSuccessButton.Click += new System.EventHandler(this.scatterGatherSuccessButton_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.scatterGatherSuccessButton);
            this.groupBox1.Location = new System.Drawing.Point(16, 277);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(303, 110);
            this.groupBox1.TabIndex = 9;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Scatter Gather";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.twoWaySuccessMessageSessionButton);
            this.groupBox2.Controls.Add(this.twoWayAlwaysFailSessionButton);
            this.groupBox2.Location = new System.Drawing.Point(337, 18);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(320, 189);
            this.groupBox2.TabIndex = 10;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Two Way Messaging";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.oneWayRoutingSuccessMessageButton);
            this.groupBox3.Controls.Add(this.oneWaySuccessMessageButton);
            this.groupBox3.Controls.Add(this.oneWayFailAlwaysMessageButton);
            this.groupBox3.Controls.Add(this.deadLetterOnFirstAttemptButton);
            this.groupBox3.Controls.Add(this.oneWayRetryThenSucceedMessageButton);
            this.groupBox3.Controls.Add(this.oneWayRetryThenFailMessageButton);
            this.groupBox3.Location = new System.Drawing.Point(12, 18);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(310, 253);
            this.groupBox3.TabIndex = 11;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "One Way Messaging";
            // 
            // oneWayRoutingSuccessMessageButton
            // 
            this.oneWayRoutingSuccessMessageButton.Location = new System.Drawing.Point(13, 176);
            this.oneWayRoutingSuccessMessageButton.Name = "oneWayRoutingSuccessMessageButton";
            this.oneWayRoutingSuccessMessageButton.Size = new System.Drawing.Size(278, 23);
            this.oneWayRoutingSuccessMessageButton.TabIndex = 12;
            this.oneWayRoutingSuccessMessageButton.Text = "One Way Routing Success Message";
            this.oneWayRoutingSuccessMessageButton.UseVisualStyleBackColor = true;
            this.oneWayRoutingSuccessMessageButton.Click += new System.EventHandler(this.oneWayRoutingSuccessMessageButton_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(674, 426);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "Form1";
            this.Text = "Test Diagnostics Methods";
            this.groupBox1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button oneWaySuccessMessageButton;
        private System.Windows.Forms.Button oneWayFailAlwaysMessageButton;
        private System.Windows.Forms.Button deadLetterOnFirstAttemptButton;
        private System.Windows.Forms.Button oneWayRetryThenFailMessageButton;
        private System.Windows.Forms.Button oneWayRetryThenSucceedMessageButton;
        private System.Windows.Forms.Button twoWaySuccessMessageSessionButton;
        private System.Windows.Forms.Button twoWayAlwaysFailSessionButton;
        private System.Windows.Forms.Button scatterGatherSuccessButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button oneWayRoutingSuccessMessageButton;
    }
}
