/*
 * Stores and reads one string in a named shared-memory block: the name the loader uses when it
 * runs as a service. create writes the string, read opens an existing block by name and returns
 * its text, and close releases the block. The Win32 subclass does the work through
 * FB_SHARED_MEMORY, while the Mono subclass does nothing and always reads null.
 */
namespace TalriVia
{
    abstract class LOADER_SHARED_MEM
	{
        // Functions
		public abstract void create( 
			  string obj_name, 
			  string name_if_service );

		public abstract string read( string obj_name );

		public abstract void close();
	} // end public class LOADER_SHARED_MEM



    class WIN32_LOADER_SHARED_MEM : LOADER_SHARED_MEM 
	{
		/// <summary>
		/// Set by create or read and cleared by close; read always ends by calling close, so after
		/// a read this is null again.
		/// </summary>
		FB_SHARED_MEMORY sm;

        // Functions

		public override void create(
			string obj_name, 
			string name_if_service )
		{
			sm = new FB_SHARED_MEMORY();

            sm.create(-1,
                obj_name,
                FILE_VIEW_PROTECT.READ_WRITE,
                ACCESS_TYPES.ALL_ACCESS,
                64u
                );
            try
			{
                sm.write(name_if_service, false);
 			}
			finally
			{
				// The finally unlocks the block even when write throws, so a failed write does not
				// leave it locked.
				sm.unlock_file();							
			}
		}

        public override string read(string obj_name)
        {
            string nameIfService = null;

            // Any failure here, such as a missing block or a denied open, is swallowed and the
            // method returns null.
            try
            {
                sm = new FB_SHARED_MEMORY();

                sm.open(obj_name, ACCESS_TYPES.FILE_MAP_READ);

                nameIfService = sm.read(false);
            }
            catch
            {
            }
			// Runs on success and failure alike, releasing the block and its mutex before the text
			// is returned.
			close();
			return nameIfService;
		}
		
        public override void close()
        {
            if (sm != null)
            {
                sm.close();
                // The mutex is closed and cleared along with the block.
                if (sm.mutex != null)
                {
                    sm.mutex.Close();
                    sm.mutex = null;
                }
                sm = null;
            }
        }
	} // end public class WIN32_LOADER_SHARED_MEM


	class MONO_LOADER_SHARED_MEM: LOADER_SHARED_MEM 
	{
        // Functions

		public override void create( 
			string obj_name, 
			string name_if_service )
		{
		}
	
		public override void close()
		{
		}

		public override string read( string obj_name )
		{
			return null;
		}
	} // end public class MONO_LOADER_SHARED_MEM

}
