namespace DiscoMAR
{
    public class BarCode
    {
        public string m_BarCodeText;
        public bool m_bBarCodeChar;
        public bool m_bEndKeyPressed;
        public bool bCapturingBarCode;
        public string m_StartChar;
        public string m_EndChar;

        public BarCode()
        {
            m_bEndKeyPressed = false;
        }

        // Returns true if a barcode is being or should be intercepted.
        public bool ProcessKeyPress(string keyPressed)
        {
            // Check for cases where a barcode should be intercepted.
            if( keyPressed == m_StartChar )
            {
                // Start of a barcode.
                m_bBarCodeChar = true;
                // A new start character drops any unfinished capture and begins empty.
                m_BarCodeText = "";
                m_bEndKeyPressed = false;
                bCapturingBarCode = true;

                return true;
            }
            else if( keyPressed == m_EndChar )
            {
                // End of a barcode.
                m_bEndKeyPressed = true;
                // The text is kept so the caller can read it.
                m_bBarCodeChar = false;
                bCapturingBarCode = false;

                return true;
            }
            else if( m_bBarCodeChar )
            {
                // In the middle of a barcode.
                m_BarCodeText += keyPressed;
                m_bEndKeyPressed = false;
                bCapturingBarCode = true;

                return true;
            }
            
            // Barcode is not being captured.
            m_BarCodeText = "";
            m_bEndKeyPressed = false;
            return false;
        }
    }

}
