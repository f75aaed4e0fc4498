shader_type canvas_item;

// Lights the layer's texture, taken as a mask, in glow_color: a steady base_strength plus a pulse
// over TIME scaled by pulse_amount (0 stops it), times glow_intensity and layer_brightness.
uniform vec4 glow_color : source_color = vec4(0.72, 1.0, 0.46, 0.52);
uniform float glow_intensity = 1.34;
uniform float base_strength = 0.28;
uniform float pulse_amount = 1.0;
uniform float layer_brightness = 1.0;

void fragment() {
	float mask = texture(TEXTURE, UV).a;
	float pulse = pulse_amount * 0.25 * (1.0 + sin(TIME * 2.0));
	float strength = (base_strength + pulse) * glow_intensity * layer_brightness;
	COLOR = vec4(glow_color.rgb, clamp(mask * glow_color.a * strength, 0.0, 1.0));
}
