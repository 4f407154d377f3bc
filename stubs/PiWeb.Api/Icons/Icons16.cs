// Stand-in for the data-service client library's 16x16 icons: blank placeholders (the art is missing).
// In the global namespace, where most callers look for it (global::Icons16).
using System.Drawing;

public static class Icons16
{
	private static Bitmap Blank() => new Bitmap( 16, 16 );

	public static Bitmap add_button => Blank();

	public static Bitmap application_control_play => Blank();

	public static Bitmap application_delete => Blank();

	public static Bitmap arrow_down => Blank();

	public static Bitmap arrow_download => Blank();

	public static Bitmap arrow_up => Blank();

	public static Bitmap border_bold => Blank();

	public static Bitmap border_bold_bottom => Blank();

	public static Bitmap border_bold_left => Blank();

	public static Bitmap border_bold_right => Blank();

	public static Bitmap border_bold_top => Blank();

	public static Bitmap cancel => Blank();

	public static Bitmap certificate => Blank();

	public static Bitmap character_bold_small => Blank();

	public static Bitmap character_italic_small => Blank();

	public static Bitmap clipboard_copy => Blank();

	public static Bitmap clipboard_cut => Blank();

	public static Bitmap clipboard_paste => Blank();

	public static Bitmap cloud => Blank();

	public static Bitmap comment => Blank();

	public static Bitmap delete => Blank();

	public static Bitmap eye => Blank();

	public static Bitmap folder_picture => Blank();

	public static Bitmap font_grow => Blank();

	public static Bitmap font_shrink => Blank();

	public static Bitmap form_items => Blank();

	public static Bitmap object_position_bring_front => Blank();

	public static Bitmap object_position_send_back => Blank();

	public static Bitmap objects_group => Blank();

	public static Bitmap objects_ungroup => Blank();

	public static Bitmap paragraph_align_center => Blank();

	public static Bitmap paragraph_align_left => Blank();

	public static Bitmap paragraph_align_right => Blank();

	public static Bitmap picture_attach => Blank();

	public static Bitmap pin_blue => Blank();

	public static Bitmap reload_rotate => Blank();

	public static Bitmap rename => Blank();

	public static Bitmap save => Blank();

	public static Bitmap security_lock => Blank();

	public static Bitmap server => Blank();

	public static Bitmap server_update => Blank();

	public static Bitmap sort_az => Blank();

	public static Bitmap sort_az_disabled => Blank();

	public static Bitmap sort_az_grouped => Blank();

	public static Bitmap sort_az_grouped_disabled => Blank();

	public static Bitmap sort_az_grouped_hot => Blank();

	public static Bitmap sort_az_hot => Blank();

	public static Bitmap sort_number => Blank();

	public static Bitmap sort_number_disabled => Blank();

	public static Bitmap sort_number_hot => Blank();

	public static Bitmap tag => Blank();

	public static Bitmap text_vertical_align_bottom => Blank();

	public static Bitmap text_vertical_align_center => Blank();

	public static Bitmap text_vertical_align_top => Blank();

	public static Bitmap tool_pen_point_add => Blank();

	public static Bitmap tool_pen_point_remove => Blank();

	public static Bitmap warning => Blank();
}
